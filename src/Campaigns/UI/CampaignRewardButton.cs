/*
 * Reward hex that shows a soft-currency icon by default and raises RewardClicked with itself when
 * clicked.
 */
using System;
using Campaign.Data;
using UnityEngine.EventSystems;

namespace Campaigns.UI
{
    using Campaign.Settings;

    public class CampaignRewardButton : AbstractCampaignActionButton<CampaignRewardSettings>, IPointerClickHandler
    {
        protected override string DefaultIconId { get; } = "IconSoft";

        public event Action<CampaignRewardButton> RewardClicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            RewardClicked?.Invoke(this);
        }
    }
}
