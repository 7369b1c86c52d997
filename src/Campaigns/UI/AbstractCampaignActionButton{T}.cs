/*
 * Base view for one hex on a campaign map, generic over the hex's settings type. Init stores the
 * campaign and the settings, and the settings setter refreshes the icon. Assigning Data, usually
 * through FetchData, re-evaluates the state and tweens the hex and icon colours. Subclasses change
 * the look by overriding the icon id and the three predicate hooks used by OnStateChanged. Init
 * should run before FetchData, because those state hooks read Campaign.
 */
using System.Collections.Generic;
using System.Linq;
using Campaign.Data;
using Campaign.Settings;
using DG.Tweening;
using UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Campaigns.UI
{
    public abstract class AbstractCampaignActionButton<T> : AbstractCampaignActionButton where T: CampaignHexSettings
    {
        [SerializeField]
        private Image _hexImage;

        [SerializeField]
        private Image _contentImage;

        protected Image HexImage { get { return _hexImage; } }

        protected Image ContentImage { get { return _contentImage; } }

        [SerializeField]
        private T _settings;

        [Inject(Optional = true)]
        protected Campaign.CampaignService _campaignService;

        [Inject]
        private ImageFactory _imageFactory;

        private CampaignActionData _data;

        protected virtual string DefaultIconId { get; } = string.Empty;
        /// <summary>
        /// Falls back to DefaultIconId when the settings are null or carry no icon id.
        /// </summary>
        protected virtual string IconId => string.IsNullOrEmpty(Settings?.IconId) ? DefaultIconId : Settings.IconId;

        public T Settings
        {
            get { return _settings; }
            private set
            {
                _settings = value;
                OnSettingsChanged();
            }
        }

        public CampaignActionData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                OnStateChanged(0.4f);
            }
        }

        /// <summary>
        /// Reads Data.State, so Data must have been assigned first.
        /// </summary>
        public bool IsAvailable => Data.State == CampaignActionState.Available;

        public override void FetchData(IEnumerable<CampaignActionData> actions)
        {
            // An action missing from the list still gets data: a placeholder with this hex's id
            // and Unavailable state, so later state checks have something to read.
            var data = actions.FirstOrDefault(x => x.Id == Settings.Id);

            if (data == null)
            {
                Data = new CampaignActionData
                {
                    Id = Settings.Id,
                    State = CampaignActionState.Unavailable
                };
            }
            else
            {
                Data = data;
            }
        }
        
        protected virtual void Awake()
        {
            // GetComponentInChildren also checks this object itself, so this replaces any
            // serialized hex image with the first Image found.
            _hexImage = GetComponentInChildren<Image>();

            if (_contentImage == null)
            {
                // When no content image is serialized, the last Image in the hierarchy is used.
                _contentImage = GetComponentsInChildren<Image>().Last();
            }
        }

        protected virtual void OnSettingsChanged()
        {
            UpdateContentImage();
        }

        protected override void OnStateChanged(float time = 0.4f)
        {
            // Stops a running colour tween on the icon so the new state does not race the previous
            // one.
            DOTween.Kill(ContentImage);
            
            if (IsHexHighlighted())
            {
                // A subclass may colour the hex itself; when it does, Highlight is skipped.
                if (!OverrideHexColor())
                {
                    Hex.Highlight();
                }
            }
            else
            {
                Hex.Lowlight();
            }

            ContentImage.DOColor(IsContentImageFullColored() ? Hex.FullColor : Hex.HalfColor, time).SetEase(Ease.Linear).Play();
        }

        protected virtual bool OverrideHexColor()
        {
            return false;
        }

        protected virtual bool IsHexHighlighted()
        {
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
            Hex.SetCoords(settings.Column, settings.Row);
        }

        #region Icon

        public virtual void UpdateContentImage()
        {
            if (Settings == null || ContentImage == null || string.IsNullOrEmpty(IconId))
            {
                return;
            }

            var sprite = _imageFactory.GetSprite(IconId);
            if (sprite == null)
            {
                return;
            }

            // The resolved id, including a default, is written back into the settings.
            Settings.IconId = IconId;
            ContentImage.sprite = sprite;
        }

        #endregion
    }
}
