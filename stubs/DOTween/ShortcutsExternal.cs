// Stand-in for DOTween: the shortcut tweens on stand-ins written elsewhere (Camera, SpriteRenderer, CanvasGroup and the UI Graphic, Image, Text, ScrollRect).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class ShortcutExtensions
    {
        public static TweenerCore<float, float, FloatOptions> DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return Tweeners.ForFloat(() => target.orthographicSize, x => target.orthographicSize = x, endValue, duration, target);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return Tweeners.ForColor(() => target.color, x => target.color = x, endValue, duration, target);
        }
    }

    public static partial class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Tweeners.ForFloat(() => target.alpha, x => target.alpha = x, endValue, duration, target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return Tweeners.ForColor(() => target.color, x => target.color = x, endValue, duration, target);
        }

        /// <summary>Fades the alpha of the color; red, green and blue are left alone.</summary>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return Tweeners.ForAlpha(() => target.color, x => target.color = x, endValue, duration, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            // This stub passes endValue on unclamped, unlike DOTween, which first clamps it to the
            // 0 to 1 range before tweening fillAmount.
            return Tweeners.ForFloat(() => target.fillAmount, x => target.fillAmount = x, endValue, duration, target);
        }

        /// <summary>Types the text out over the duration; with rich text on, tags are written whole.</summary>
        public static TweenerCore<string, string, StringOptions> DOText(this Text target, string endValue, float duration, bool richTextEnabled = true)
        {
            return Tweeners.ForText(() => target.text, x => target.text = x, endValue, duration, richTextEnabled, target);
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration)
        {
            return Tweeners.ForFloat(() => target.horizontalNormalizedPosition, x => target.horizontalNormalizedPosition = x, endValue, duration, target);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration)
        {
            return Tweeners.ForFloat(() => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration, target);
        }
    }
}
