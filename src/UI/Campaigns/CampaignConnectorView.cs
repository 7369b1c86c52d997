/*
 * A connector hex that turns in 60-degree steps and can show a lock icon. Its availability and
 * highlight come from the campaign service's mission state rather than from Data.
 */
using DG.Tweening;
using UnityEngine;
using Campaign.Settings;

namespace UI.Campaigns
{
    public class CampaignConnectorView : AbstractCampaignActionButton<CampaignConnectorSettings>
    {
        /// <summary>
        /// This property hides the base one instead of overriding it. Base code still reads
        /// Data.State, while the overrides below use the service.
        /// </summary>
        public bool IsAvailable => _campaignService.IsMissionAvailable(Campaign.Settings.Id, Settings.MissionId);

        public int Rotation
        {
            get { return Settings?.Rotation ?? 0;}
            set
            {
                if (Settings != null && HexImage != null)
                {
                    // Each step turns the hex's parent by 60 degrees; for example, 2 gives 120.
                    // The icon's parent is reset to world identity so the icon stays upright. The
                    // value is not wrapped, so 7 looks the same as 1.
                    HexImage.GetComponent<Transform>().parent.localRotation = Quaternion.Euler(0f, 0f, value * 60f);
                    ContentImage.GetComponent<Transform>().parent.rotation = Quaternion.identity;
                    Settings.Rotation = value;
                }
            }
        }

        protected override string DefaultIconId { get; } = "lock_small";

        public void RotateRight()
        {
            Rotation--;
        }

        public void RotateLeft()
        {
            Rotation++;
        }

        protected override void OnSettingsChanged()
        {
            base.OnSettingsChanged();
            // Reapplies the stored rotation to the transforms of the newly assigned settings.
            Rotation = Rotation;
        }

        protected override void OnStateChanged(float time = .4F)
        {
            if (!Settings.WithLock)
            {
                // Hides the icon for connectors without a lock; nothing in this class shows it
                // again.
                ContentImage.enabled = false;
            }

            ContentImage.DOKill();
            HexImage.DOKill();

            // Colors the hex directly instead of calling Highlight or Lowlight.
            HexImage.DOColor(IsHexHighlighted() ? Hex.FullColor : Hex.HalfColor, time).SetEase(Ease.Linear).Play();

            if (Settings.WithLock)
            {
                // When the mission is unavailable, the lock fades toward the zero color rather
                // than the half color.
                ContentImage.DOColor(IsContentImageFullColored() ? Hex.FullColor : Hex.ZeroColor, time).SetEase(Ease.Linear).Play();
            }
        }

        protected override bool IsHexHighlighted()
        {
            var isMissionCompleted = _campaignService.IsMissionCompleted(Campaign.Settings.Id, Settings.MissionId);
            // Highlights when the campaign is available and the mission is either completed, or
            // locked and available.
            return Campaign.IsAvailable && (isMissionCompleted || (Settings.WithLock && IsAvailable));
        }

        protected override bool IsContentImageFullColored()
        {
            return Campaign.IsAvailable && IsAvailable;
        }
    }
}
