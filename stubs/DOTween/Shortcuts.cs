// Stand-in for DOTween: the shortcut tweens on the engine's core types (Transform, RectTransform) and DOKill on any component.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        /// <summary>Moves the world position.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Tweeners.ForVector3(() => target.position, x => target.position = x, endValue, duration, target);
        }

        /// <summary>Moves the local position.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Tweeners.ForVector3(() => target.localPosition, x => target.localPosition = x, endValue, duration, target);
        }

        /// <summary>Scales the local scale.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tweeners.ForVector3(() => target.localScale, x => target.localScale = x, endValue, duration, target);
        }

        /// <summary>Scales the local scale to the same value on all three axes.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Kills the running tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }

    public static partial class DOTweenModuleUI
    {
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return Tweeners.ForVector2(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorMin(this RectTransform target, Vector2 endValue, float duration)
        {
            return Tweeners.ForVector2(() => target.anchorMin, x => target.anchorMin = x, endValue, duration, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
        {
            return Tweeners.ForVector2(() => target.anchorMax, x => target.anchorMax = x, endValue, duration, target);
        }
    }
}
