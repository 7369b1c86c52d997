/*
 * Shows a message with an optional title. It slides the panel in from the right and types the
 * message over one second while a looping typing sound plays. A click while the slide or the
 * typing is still running jumps both to their end, callbacks included. A click after that closes
 * the popup, which plays the hide sound, slides the panel back out and destroys it when the slide
 * ends. _isClosing makes Close run only once.
 */
using UI.Controls;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using System;
using DG.Tweening;
using UnityEngine.EventSystems;
using Audio;
using Utils.Localization;

namespace UI.Popup
{
    public class MessagePopup : Popup, IPointerClickHandler
    {
        [SerializeField]
        private Text _titleText;

        [SerializeField]
        private Text _messageText;

        [SerializeField]
        private AudioClip _textAudioClip;

        [SerializeField]
        private AudioClip _showAudioClip;

        [SerializeField]
        private AudioClip _hideAudioClip;

        [SerializeField]
        private RectTransform _content;

        private AudioSource _audioSource;
        private bool _isClosing = false;

        public void ShowLocalized(string messageId, string titleId = null)
        {
            // An empty id gives null rather than a conversion. A null title makes Show hide the
            // title field.
            string title = string.IsNullOrEmpty(titleId) ? null : Localizer.Instance.Convert(titleId);
            string message = string.IsNullOrEmpty(messageId) ? null : Localizer.Instance.Convert(messageId);

            Show(message, title);
        }

        public void Show(string message, string title = null)
        {
            if (_audioSource != null && _audioSource.isPlaying)
            {
                _audioSource.Stop();
            }

            _messageText.DOKill();

            // There is no instant option here. The panel always starts one parent width to the
            // right and slides in over 0.5 s.
            _content.anchorMin = new Vector2(1f, 0f);
            _content.anchorMax = new Vector2(2f, 1f);

            _content.DOAnchorMin(new Vector2(0f, 0f), 0.5f).SetEase(DG.Tweening.Ease.InOutQuad).Play();
            _content.DOAnchorMax(new Vector2(1f, 1f), 0.5f).SetEase(DG.Tweening.Ease.InOutQuad).Play();

            gameObject.SetActive(true);

            _messageText.text = string.Empty;

            // With an empty title, the title field is hidden and cleared, so the message shows
            // alone.
            if (string.IsNullOrEmpty(title))
            {
                _titleText.gameObject.SetActive(false);
                _titleText.text = string.Empty;
            }
            else
            {
                _titleText.gameObject.SetActive(true);
                _titleText.text = title;
            }

            _messageText.DOText(
                message,
                1f,
                true
                ).SetEase(Ease.Linear)
                .OnComplete(OnTextAnimationDone)
                .Play();

            AudioManager.Instance.Play(AudioManager.Channel.UI, _showAudioClip);
            _audioSource = AudioManager.Instance.Play(AudioManager.Channel.UI, _textAudioClip);

            if (_audioSource != null)
            {
                _audioSource.loop = true;
            }
        }

        public override void Close()
        {
            // The flag is never cleared, so a popup closes only once.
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

            _content.DOAnchorMin(new Vector2(1f, 0f), 0.5f).SetEase(DG.Tweening.Ease.InOutQuad).Play();
            _content.DOAnchorMax(new Vector2(2f, 1f), 0.5f).SetEase(DG.Tweening.Ease.InOutQuad).OnComplete(() => Destroy(gameObject)).Play();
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
            // Completing with callbacks runs OnTextAnimationDone, which stops the typing sound. A
            // click during the slide-out also jumps to its end, so its destroy runs at once.
            if (DOTween.IsTweening(_content) || DOTween.IsTweening(_messageText))
            {
                DOTween.Complete(_content, true);
                DOTween.Complete(_messageText, true);
            }
            else
                Close();
        }
    }
}
