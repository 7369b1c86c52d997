using UnityEngine;

namespace Audio
{
	/// <summary>
	/// The interface sounds: buttons (valid and invalid taps) and module dragging, played on the UI channel.
	/// </summary>
	public class UIAudio : BehaviourSingleton<UIAudio>
	{
		[SerializeField] private AudioClip m_buttonClip;
		[SerializeField] private AudioClip m_buttonInvalidClip;
		[SerializeField] private AudioClip m_moduleDragClip;

		public void PlayButton ()
		{
			Play (m_buttonClip);
		}

		public void PlayButtonInvalid ()
		{
			Play (m_buttonInvalidClip);
		}

		public void PlayModuleDragSound ()
		{
			Play (m_moduleDragClip);
		}

		private void Play (AudioClip clip)
		{
			BehaviourSingleton<AudioManager>.Instance.Play (AudioManager.Channel.UI, clip);
		}
	}
}
