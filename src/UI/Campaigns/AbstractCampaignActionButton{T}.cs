/*
 * A hex button for one campaign action, configured by settings of type T. Init stores the campaign
 * and settings, and assigning the settings loads the icon sprite through the image factory.
 * FetchData then picks the action whose id matches, or builds an unavailable placeholder.
 * Assigning Data cross-fades the content image and highlights or lowlights the hex. Subclasses
 * override the highlight, color and icon hooks to change how each state looks.
 */
using System.Collections.Generic;
using System.Linq;
using Campaign;
using Campaign.Data;
using Campaign.Settings;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Campaigns
{
    public abstract class AbstractCampaignActionButton<T> : AbstractCampaignActionButton where T : CampaignHexSettings
    {
        /// <summary>
        /// Optional injection, so the field stays null when the container has no binding for it.
        /// </summary>
        [Inject(Optional = true)] protected CampaignService _campaignService;

        [SerializeField] private Image _hexImage;
        [SerializeField] private Image _contentImage;
        [SerializeField] private T _settings;

        [Inject] private ImageFactory _imageFactory;

        private CampaignActionData _data;

        protected Image HexImage => _hexImage;
        protected Image ContentImage => _contentImage;
        /// <summary>
        /// Falls back to DefaultIconId when there are no settings or the icon id is empty; the base
        /// default is an empty string, which makes UpdateContentImage return early.
        /// </summary>
        protected virtual string IconId => string.IsNullOrEmpty(Settings?.IconId) ? DefaultIconId : Settings.IconId;

        protected virtual string DefaultIconId { get; } = string.Empty;

        public T Settings
        {
            get => _settings;
            private set
            {
                _settings = value;
                OnSettingsChanged();
            }
        }

        public CampaignActionData Data
        {
            get => _data;
            set
            {
                _data = value;
                OnDataChanged();
            }
        }

        /// <summary>
        /// Reads Data.State, so Data must be assigned first, for example by FetchData.
        /// </summary>
        public bool IsAvailable => Data.State == CampaignActionState.Available;

        public override void FetchData(IEnumerable<CampaignActionData> actions)
        {
            // On duplicate ids the first match wins; with no match, the placeholder keeps Data
            // non-null for later reads of Data.State.
            var action = actions.FirstOrDefault(x => x.Id == Settings.Id);
            if (action == null)
            {
                Data = new CampaignActionData
                {
                    Id = Settings.Id,
                    State = CampaignActionState.Unavailable
                };
            }
            else
            {
                Data = action;
            }
        }

        protected virtual void Awake()
        {
            // Always overwrites the serialized hex image with the first Image in hierarchy order.
            // The content image defaults to the last Image found, so when there is only one Image,
            // both fields point to it.
            _hexImage = GetComponentInChildren<Image>();
            if (_contentImage == null)
            {
                _contentImage = GetComponentsInChildren<Image>().Last();
            }
        }

        protected virtual void OnSettingsChanged()
        {
            UpdateContentImage();
        }

        protected virtual void OnDataChanged()
        {
            OnStateChanged(0.4f);
        }

        protected override void OnStateChanged(float time = .4F)
        {
            // Stops any running fade so the new tween does not compete with an older one.
            ContentImage.DOKill();

            if (IsHexHighlighted())
            {
                // A subclass returns true here to color the hex itself, which skips Highlight;
                // Lowlight is still applied in the non-highlighted case.
                if (!OverrideHexColor())
                {
                    Hex.Highlight();
                }
            }
            else
            {
                Hex.Lowlight();
            }

            ContentImage.DOColor(IsContentImageFullColored() ? Hex.FullColor : Hex.HalfColor, time).SetEase(Ease.Linear)
                .Play();
        }

        protected virtual bool OverrideHexColor()
        {
            return false;
        }

        protected virtual bool IsHexHighlighted()
        {
            // Any state other than Unavailable highlights the hex, but only while the campaign is
            // available.
            return Campaign.IsAvailable && Data.State != CampaignActionState.Unavailable;
        }

        protected virtual bool IsContentImageFullColored()
        {
            return Campaign.IsAvailable && IsAvailable;
        }

        public void Init(Campaign.Campaign campaign, T settings)
        {
            Campaign = campaign;
            Settings = settings;
            // The Settings setter has already run OnSettingsChanged, so the sprite loads before
            // the coordinates are set.
            Hex.SetCoords(settings.Column, settings.Row);
        }

        public void UpdateContentImage()
        {
            if (Settings == null || ContentImage == null || string.IsNullOrEmpty(IconId))
            {
                return;
            }

            var sprite = _imageFactory.GetSprite(IconId, null);
            if (sprite == null)
            {
                // If the sprite is missing, the previous sprite and the settings are left
                // unchanged.
                return;
            }

            // Writes the resolved id back into the settings, so a fallback default becomes stored
            // there too.
            Settings.IconId = IconId;
            ContentImage.sprite = sprite;
            // Resizes the image rect to the sprite's pixel size.
            ContentImage.SetNativeSize();
        }
    }
}
