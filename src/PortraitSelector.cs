/*
 * Animates a pair of portrait images so the chosen one is drawn on top, tinted white, and moved
 * and scaled to its configured active pose. The other image darkens and returns to the position
 * and scale it had at Start. Start must run before Choose, because Choose uses the transforms and
 * inactive poses cached there.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PortraitSelector : MonoBehaviour
{
    [SerializeField]
    private Image _maleImage, _femaleImage;

    [SerializeField]
    private Vector2
        _malePosActive,
        _maleScaleActive,
        _femalePosActive,
        _femaleScaleActive;

    RectTransform _maleTransform, _femaleTransform; 
    Vector2 _malePosInactive, _femalePosInactive;
    Vector2 _maleScaleInactive, _femaleScaleInactive;

    /// <summary>
    /// Multiplies the image colour down to 30% brightness while keeping it fully opaque.
    /// </summary>
    readonly Color _fadeColor = new Color(0.3f, 0.3f, 0.3f, 1f);

    void Start()
    {
        _maleTransform = _maleImage.GetComponent<RectTransform>();
        _femaleTransform = _femaleImage.GetComponent<RectTransform>();
        // The inactive poses are read from the scene layout, so the inspector only sets the active
        // ones.
        _malePosInactive = _maleTransform.anchoredPosition;
        _femalePosInactive = _femaleTransform.anchoredPosition;
        _maleScaleInactive = _maleTransform.localScale;
        _femaleScaleInactive = _femaleTransform.localScale;
    }

    public void Choose(Data.Genders gender)
    {
        // Killing tweens by target first lets a new choice take over a half-finished animation
        // instead of fighting it.
        DOTween.Kill(_maleImage);
        DOTween.Kill(_femaleImage);
        DOTween.Kill(_maleTransform);
        DOTween.Kill(_femaleTransform);

        if (gender == Data.Genders.Male)
        {
            // Moving to the last sibling draws this portrait over the other one under the same
            // parent.
            _maleTransform.SetAsLastSibling();
            _maleImage.DOColor(Color.white, 1.0f).Play();
            _femaleImage.DOColor(_fadeColor, 1.0f).Play();

            _maleTransform.DOScale(_maleScaleActive, 1.0f).Play();
            _maleTransform.DOAnchorPos(_malePosActive, 1.0f).Play();
            _femaleTransform.DOScale(_femaleScaleInactive, 1.0f).Play();
            _femaleTransform.DOAnchorPos(_femalePosInactive, 1.0f).Play();
        }
        else
        {
            // Every value other than Male lands in this branch and selects the female portrait.
            _femaleTransform.SetAsLastSibling();
            _maleImage.DOColor(_fadeColor, 1.0f).Play();
            _femaleImage.DOColor(Color.white, 1.0f).Play();

            _maleTransform.DOScale(_maleScaleInactive, 1.0f).Play();
            _maleTransform.DOAnchorPos(_malePosInactive, 1.0f).Play();
            _femaleTransform.DOScale(_femaleScaleActive, 1.0f).Play();
            _femaleTransform.DOAnchorPos(_femalePosActive, 1.0f).Play();
        }
    }
}
