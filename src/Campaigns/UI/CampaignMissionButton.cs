/*
 * Mission hex that reports pointer clicks through MissionClicked and shows an index label set
 * through Text. It always uses the mission icon and ignores any icon id in the settings. An
 * available hex is coloured with the hex's available-state colour instead of the normal highlight.
 */
using System;
using Campaign.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Campaigns.UI
{
    using Campaign.Settings;

    public class CampaignMissionButton : AbstractCampaignActionButton<CampaignMissionSettings>, IPointerClickHandler
    {
        private Text _indexText;

        protected override string DefaultIconId { get; } = "mission_small";

        protected override string IconId => DefaultIconId;

        private Text IndexText
        {
            get
            {
                // Looked up lazily, including inactive children, and cached after the first hit.
                return _indexText ?? (_indexText = GetComponentInChildren<Text>(true));
            }
        }

        public event Action<CampaignMissionButton> MissionClicked;

        protected override void Awake()
        {
            base.Awake();

            // The label may start inactive in the prefab, so it is switched on here.
            if (IndexText != null)
            {
                IndexText.gameObject.SetActive(true);
            }
        }

        public string Text
        {
            set
            {
                if (IndexText == null)
                {
                    return;
                }
                IndexText.text = value;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            MissionClicked?.Invoke(this);
        }

        protected override bool OverrideHexColor()
        {
            if (!IsAvailable)
            {
                return false;
            }

            Hex.SetAvailableStateColor();

            return true;
        }
    }
}
