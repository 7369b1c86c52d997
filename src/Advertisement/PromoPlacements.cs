using UnityEngine;

namespace Advertisement
{
    /// <summary>
    /// Shows promo placements through Unity Ads; each shown id is logged as "show placement: id".
    /// </summary>
    public class PromoPlacements : IPromoPlacements
    {
        private readonly UnityAdsWrapper _unityAds = new UnityAdsWrapper();

        public PromoPlacements()
        {
            _unityAds.Init();
        }

        public void ShowPlacement(string id)
        {
            Debug.Log($"show placement: {id}");
            _unityAds.ShowPlacement(id);
        }
    }
}
