/*
 * Shows a dialog line with a portrait. Show slides the content panel in from the right by tweening
 * its anchors, fills the portrait from the injected image factory, and types the localized text
 * over one second while a looping typing sound plays. Close plays the hide sound, then either
 * destroys the object at once or slides the panel back out and destroys it when that tween ends.
 * The two flags keep a close or a click from running twice until the next Show. OnDestroy stops
 * the sound and kills both elements' tweens so no callback reaches a destroyed object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Zenject;
using Audio;
using Utils;
using Utils.Localization;

namespace UI.Popup
{
    public class DialogPopup : Popup, IPointerClickHandler
    {
        [SerializeField]
        private Text _textField;

        [SerializeField]
        private Image _portraitImage;

        [SerializeField]
        private AudioClip _textAudioClip;

        [SerializeField]
        private AudioClip _showAudioClip;

        [SerializeField]
        private AudioClip _hideAudioClip;

        [SerializeField]
        private RectTransform _content;

        [Inject]
        private ImageFactory _imageFactory;

        private AudioSource _audioSource;
        /// <summary>
        /// Set by the first Close and cleared only by Show.
        /// </summary>
        private bool _isClosing = false;
        /// <summary>
        /// Set by the first pointer click and cleared only by Show.
        /// </summary>
        private bool _isClicked = false;

        /// <summary>
        /// Starts with an empty handler, so invoking it with no subscribers does nothing.
        /// </summary>
        public event Action<DialogPopup> Clicked = (popup) => { };

        /// <summary>
        /// Can be called again on a live popup: it stops the previous typing sound, text tween and
        /// slide (with a slide-out's pending destroy) and resets both flags before starting over.
        /// </summary>
        public void Show(string textId, string portraitId, bool instant = false)
        {
            if (_audioSource != null && _audioSource.isPlaying)
            {
                _audioSource.Stop();
            }

            _textField.DOKill();
            _content.DOKill();

            _isClicked = false;
            _isClosing = false;

            if (instant)
            {
                _content.anchorMin = new Vector2(0f, 0f);
                _content.anchorMax = new Vector2(1f, 1f);
            }
            else
            {
                // Anchors from 1 to 2 put the panel one full parent width to the right, off
                // screen. The two tweens move it back to 0–1 over 0.5 s.
                _content.anchorMin = new Vector2(1f, 0f);
                _content.anchorMax = new Vector2(2f, 1f);

                _content.DOAnchorMin(new Vector2(0f, 0f), 0.5f).SetEase(DG.Tweening.Ease.InOutQuad).Play();
                _content.DOAnchorMax(new Vector2(1f, 1f), 0.5f).SetEase(DG.Tweening.Ease.InOutQuad).Play();
            }

            gameObject.SetActive(true);

            _textField.text = string.Empty;

            AudioManager.Instance.Play(AudioManager.Channel.UI, _showAudioClip);
            // The returned source is kept so the typing loop can be stopped later. It may be null,
            // so every use checks it first.
            _audioSource = AudioManager.Instance.Play(AudioManager.Channel.UI, _textAudioClip);

            if (_audioSource != null)
            {
                _audioSource.loop = true;
            }

            Sprite portraitSprite = _imageFactory.GetSprite(portraitId, "TutorialHead");
            _portraitImage.sprite = portraitSprite;

            string text = Localizer.Instance.Convert(textId);

            // Types the text over one second at a constant rate. When typing finishes,
            // OnTextAnimationDone stops the looping typing sound.
            _textField.DOText(
                text, 
                1f, 
                true
                ).SetEase(Ease.Linear)
                .OnComplete(OnTextAnimationDone)
                .Play();
        }

        public override void Close()
        {
            Close(false);
        }

        public void Close(bool instant)
        {
            // A second Close before the next Show returns here, so the hide sound and the destroy
            // run once.
            if (_isClosing)
            {
                return;
            }

            _isClosing = true;

            if (_audioSource != null && _audioSource.isPlaying)
            {
                _audioSource.Stop();
            }

            AudioManager.Instance.Play(AudioManager.Channel.UI, _hideAudioClip);

            if (instant)
            {
                Destroy(gameObject);
                return;
            }

            _content.DOAnchorMin(new Vector2(1f, 0f), 0.5f).SetEase(DG.Tweening.Ease.InOutQuad).Play();
            // Only the anchorMax tween carries the destroy. Both tweens last 0.5 s, so the panel
            // is fully off screen when the object is destroyed.
            _content.DOAnchorMax(new Vector2(2f, 1f), 0.5f).SetEase(DG.Tweening.Ease.InOutQuad).OnComplete(() => Destroy(gameObject)).Play();
        }
        
        private void OnDestroy()
        {
            if (_audioSource != null && _audioSource.isPlaying)
            {
                _audioSource.Stop();
            }

            _content.DOKill();
            _textField.DOKill();
        }

        private void OnTextAnimationDone()
        {
            if (_audioSource != null)
            {
                _audioSource.Stop();
            }
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the first click after each Show raises Clicked.
            if (_isClicked)
                return;

            _isClicked = true;
            Clicked?.Invoke(this);
        }
    }
}
