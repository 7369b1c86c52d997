/*
 * Hex connector between campaign hexes that rotates in 60-degree steps and can show a lock icon.
 * Its highlight and lock colour follow whether the linked mission is completed or available, as
 * reported by the campaign service, instead of its own action data.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Campaigns.UI
{
    using Campaign.Settings;

    public class CampaignConnectorView : AbstractCampaignActionButton<CampaignConnectorSettings>
    {
        protected override string DefaultIconId { get; } = "lock_small";
        /// <summary>
        /// Hides the base IsAvailable. Base members that read IsAvailable still see the action
        /// state, so this view overrides IsContentImageFullColored to reach this version.
        /// </summary>
        public new bool IsAvailable => _campaignService.IsMissionAvailable(Campaign.Settings.Id, Settings.MissionId);

        public int Rotation
        {
            get { return Settings?.Rotation ?? 0; }
            set
            {
                if (Settings == null || HexImage == null)
                {
                    return;
                }

                // Example: value 2 turns the hex image's parent 120 degrees about z. The icon's
                // parent is then reset to world identity so the lock stays upright.
                HexImage.GetComponent<Transform>().parent.localRotation = Quaternion.Euler(0, 0, value * 60f);
                ContentImage.GetComponent<Transform>().parent.rotation = Quaternion.identity;
                Settings.Rotation = value;
            }
        }

        public void RotateRight()
        {
            Rotation = Rotation - 1;
        }

        public void RotateLeft()
        {
            Rotation = Rotation + 1;
        }

        protected override void OnSettingsChanged()
        {
            base.OnSettingsChanged();
            // Re-applies the stored rotation to the transforms for the new settings.
            Rotation = Rotation;
        }

        protected override void OnStateChanged(float time = 0.4f)
        {
            if (ContentImage == null)
            {
                return;
            }

            if (!Settings.WithLock)
            {
                ContentImage.enabled = false;
            }

            DOTween.Kill(ContentImage);
            DOTween.Kill(HexImage);

            HexImage.DOColor(IsHexHighlighted() ? Hex.FullColor : Hex.HalfColor, time).SetEase(Ease.Linear).Play();

            if (Settings.WithLock)
            {
                ContentImage.DOColor(IsContentImageFullColored() ? Hex.FullColor : Hex.ZeroColor, time).SetEase(Ease.Linear).Play();
            }
        }

        protected override bool IsHexHighlighted()
        {
            var isMissionCompleted = _campaignService.IsMissionCompleted(Campaign.Settings.Id, Settings.MissionId);
            // Lit when the mission is completed, or when a lock is shown and the mission is open.
            return Campaign.IsAvailable && (isMissionCompleted || (Settings.WithLock && IsAvailable));
        }

        protected override bool IsContentImageFullColored()
        {
            return Campaign.IsAvailable && IsAvailable;
        }
        
        public override void UpdateContentImage()
        {
            base.UpdateContentImage();

            if (ContentImage != null)
            {
                ContentImage.SetNativeSize();
            }
        }
    }
}
