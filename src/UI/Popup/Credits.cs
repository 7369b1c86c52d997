/*
 * Scrolls the credits and then closes. Start caches the child ScrollRect's movement type and
 * inertia, loads the "credits" text asset and tweens the vertical normalized position from the
 * start value to the end value at a fixed speed. The popup closes when the tween completes.
 * StopScrolling kills the tween and restores the cached settings.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class Credits : Popup
    {

        /// <summary>
        /// With SetSpeedBased this is a rate in normalized units per second, not a duration. At
        /// 0.1, the default travel from 1.65 to -0.6 is 2.25 units and takes 22.5 seconds.
        /// </summary>
        [SerializeField] 
        private float _scrollSpeed = 0.1f;
        
        [SerializeField] 
        private float _initialNormalizedPosition = 1.65f;
        
        [SerializeField] 
        private float _endNormalizedPosition = -0.6f;
        
        [SerializeField] 
        private Text _creditsText;
        
        private ScrollRect _scrollRect;
        private Tween _scrollingTween;

        private ScrollRect.MovementType _initialMovementType;
        private bool _initialInertia;

        private void Start ()
        {
            _scrollRect = GetComponentInChildren<ScrollRect> ();

            _initialMovementType = _scrollRect.movementType;
            _initialInertia = _scrollRect.inertia;
            StartScrolling ();
        }

        public void StopScrolling()
        {
            _scrollingTween.SafeKill ();
            
            _scrollRect.movementType = _initialMovementType;
            _scrollRect.inertia = _initialInertia;
        }
        private void StartScrolling()
        {
            _creditsText.text = Resources.Load<TextAsset>("credits").text;

            _scrollingTween.SafeKill ();

            // Unrestricted lets the position go outside 0 to 1, which both default start and end
            // values do.
            _scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
            _scrollRect.velocity = Vector2.zero;
            _scrollRect.verticalNormalizedPosition = _initialNormalizedPosition;

            _scrollingTween =
                _scrollRect.DOVerticalNormalizedPos (_endNormalizedPosition, _scrollSpeed).SetSpeedBased ().SetEase (Ease.Linear).OnComplete (
                    delegate
                    {
                        Close ();
                    }).Play ();
        }


        private void OnDestroy ()
        {
            _scrollingTween?.SafeKill ();
        }
    }
}
