/*
 * Thin wrapper over the static Unity Ads API. Init initializes only on supported platforms and
 * only if not yet initialized. ShowPlacement shows an ad placement by id and calls onComplete
 * whatever the result, with null allowed.
 */
using UnityEngine;
using UnityEngine.Advertisements;

namespace Advertisement {
    public class UnityAdsWrapper {
        public void Init() {
            Debug.Log($"uads: supported={UnityEngine.Advertisements.Advertisement.isSupported}, initialized={UnityEngine.Advertisements.Advertisement.isInitialized}");
            if (!UnityEngine.Advertisements.Advertisement.isSupported || UnityEngine.Advertisements.Advertisement.isInitialized) return;

            UnityEngine.Advertisements.Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
            Debug.Log($"uads: initialized=: {UnityEngine.Advertisements.Advertisement.isInitialized}");
        }

        public void ShowPlacement(string id, System.Action onComplete = null) {
            var options = new ShowOptions { resultCallback = result => onComplete?.Invoke() };
            UnityEngine.Advertisements.Advertisement.Show(id, options);
        }
    }
}
