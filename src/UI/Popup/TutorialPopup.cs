/*
 * Tutorial dialog: the text setter prepares the string, Show clears the label and plays the show
 * sound and animation, and AnimateText types the string out over one second with a looping sound.
 * A string with a [BR] marker is split, and the first Close hands the rest to FirstTimeFlow as a
 * new dialog before hiding through the second Close.
 */
using Audio;
using Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class TutorialPopup : Popup
	{
		[SerializeField]
		private Text m_text;

		[SerializeField]
		private string m_textString;

		[SerializeField]
		private Animator m_animator;

		private AudioSource m_audioSource;

		[SerializeField]
		private AudioClip m_textAudioClip;

		[SerializeField]
		private AudioClip m_showAudioClip;

		[SerializeField]
		private AudioClip m_hideAudioClip;

		public bool dontAnimate = false;

		bool m_isTwoPart;
        string m_endString;
		void Start()
		{
			Show();
		}

		public void Show()
		{
			m_text.text = "";

			if (!dontAnimate)
			{
				BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.UI, m_showAudioClip);
				m_animator.Play("Show");
			}
		}
		
		public override void Close()
		{

			if (m_isTwoPart)
			{
				FirstTimeFlow.Instance.ShowDialog(m_endString, true);

				m_isTwoPart = false;

				Close();
				return;
			}

			BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.UI, m_hideAudioClip);

			if (m_audioSource != null && m_audioSource.isPlaying)
				m_audioSource.Stop();

			m_animator.Play("Hide");
			// The delay leaves time for the Hide animation before the object is removed.
			Destroy(gameObject, 0.45f);
		}

		void OnDestroy()
		{
			// Stops the looping typing sound if the popup is destroyed before the text finished.
			if (m_audioSource != null && m_audioSource.isPlaying)
				m_audioSource.Stop();
		}

		public string text
		{
			set
			{
				m_textString = value;

				if(m_textString.Contains("%PLAYER%")) m_textString = m_textString.Replace("%PLAYER%", PlayerData.Instance.Nickname);

				// Only the first [BR] splits; 4 skips the marker itself, so "Hi[BR]Go" keeps "Hi"
				// here and "Go" for the second part.
				int index = m_textString.IndexOf("[BR]");
				if (index != -1)
				{
					string substringFirst = m_textString.Substring(0, index);
					m_endString = m_textString.Substring(index + 4);
					m_textString = substringFirst;
					m_isTwoPart = true;
				}
			}
		}

		public Animator animator
		{
			get
			{
				return m_animator;
			}
		}

		public void AnimateText()
		{
			m_audioSource = BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.UI, m_textAudioClip);

			if(m_audioSource != null)
				m_audioSource.loop = true;

			m_text.DOText(m_textString, 1).SetEase(Ease.Linear).OnComplete(OnTextAnimationDone).Play();
		}

		void OnTextAnimationDone()
		{
			if (m_audioSource != null)
			{
				m_audioSource.Stop();
			}
		}
	}
}
