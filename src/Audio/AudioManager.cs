/*
 * A singleton that creates a pool of AudioSources in Awake and, for each play request, hands out
 * the first idle one, routed to the mixer group of its channel. Music also uses a pooled source,
 * kept in m_musicSource and faded by coroutines. PlayMusic and StopMusic both call
 * StopAllCoroutines, so a newer music call cancels any fade in progress. SetSoundEnabled mutes or
 * restores everything through the master mixer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Audio
{
	public class AudioManager : BehaviourSingleton<AudioManager>
	{
		public enum Channel
		{
			UI,
			Music,
			SoundEffectsGeneric,
			SoundEffectsShoot,
			SoundEffectsImpact,
			SoundEffectsLaser,
			SoundEffectsExplosion
		}

		[SerializeField] private int                       m_sourceCount      = 40;
		[SerializeField] private List<AudioSource>         m_sources          = new List<AudioSource>();
		/// <summary>
		/// This list runs parallel to m_mixerGroups: a channel's output is the group at that
		/// channel's index here. Every channel passed to Play must therefore be listed.
		/// </summary>
		[SerializeField] private List<Channel>             m_mixerChannels    = new List<Channel>();
		[SerializeField] private List<AudioMixerGroup>     m_mixerGroups      = new List<AudioMixerGroup>();
		[SerializeField] private AudioMixer                m_masterMixer;
		[SerializeField] private AudioSource               m_sourcePrefab;
		private AudioSource                                m_musicSource;
		[SerializeField] private List<AudioClip>           m_musicMenu;
		[SerializeField] private List<AudioClip>           m_musicBattle;
		[SerializeField] private List<AudioClip>           m_musicVictory;
		[SerializeField] private List<AudioClip>           m_musicDefeat;
		[SerializeField] private string                    m_menuMusicName;
		[SerializeField] private string                    m_battleMusicName;
		[SerializeField] private string                    m_victoryMusicName;
		[SerializeField] private string                    m_defeatMusicName;

		public enum Music
		{
			Menu,
			Battle,
			BattleVictory,
			BattleDefeat,
		}

		/// <summary>
		/// This starts as Battle, so a first unforced PlayMusic(Battle) is skipped.
		/// </summary>
		private Music m_currentMusic = Music.Battle;
		/// <summary>
		/// This is recorded even when the request is skipped, so StartMusicPlayback can replay it
		/// with force.
		/// </summary>
		private Music m_lastMusicType;
		private float m_debugLogTimer = 0;
		private int m_debugCounter = 0;

		/// <summary>
		/// The same clip name is not started again within 0.15 s. For example, a clip played at
		/// 10.00 s returns null at 10.10 s and plays again at 10.16 s. Different clips that share a
		/// name share this window.
		/// </summary>
		const float MIN_CLIP_PLAY_TIME_FROM_LAST = 0.15f;
		Dictionary<string, float> m_clipPlayTimes = new Dictionary<string, float>();

		protected override void Awake ()
		{
			base.Awake ();

			for (int i = 0; i < m_sourceCount; i++)
			{
				AudioSource source = Instantiate (m_sourcePrefab);
				source.transform.SetParent (this.transform);
				m_sources.Add (source);
			}

			SetSoundEnabled (Data.CustomScriptableObject<Settings>.Instance.SoundEnabled);
		}

		public void StopMusic ()
		{
			StopAllCoroutines ();
			if (m_musicSource != null)
				StartCoroutine (FadeMusicOut (m_musicSource));
		}

		public void PlayMusic (Music music, bool force = false, bool loop = true)
		{
			m_lastMusicType = music;
			if (music == m_currentMusic && force == false)
				return;

			m_currentMusic = music;
			List<AudioClip> clips = new List<AudioClip>();

			switch (music)
			{
			case Music.Menu:
				clips = m_musicMenu;
				break;
			case Music.Battle:
				clips = m_musicBattle;
				break;
			case Music.BattleVictory:
				clips = m_musicVictory;
				break;
			case Music.BattleDefeat:
				clips = m_musicDefeat;
				break;
			}
			// Any running fade is stopped first so that two coroutines never change the volume at
			// the same time.
			StopAllCoroutines ();
			StartCoroutine (FadeMusicIn (clips, loop));
		}

		private IEnumerator FadeMusicIn (List<AudioClip> clips, bool loop)
		{
			// The current track fades out at one volume unit per second, so from full volume it
			// takes about a second.
			if (m_musicSource != null)
			{
				while (m_musicSource.volume > 0)
				{
					m_musicSource.volume -= Time.deltaTime;
					yield return null;
				}
			}

			if (m_musicSource != null)
			{
				m_musicSource.clip = clips [Random.Range (0, clips.Count)];
				m_musicSource.Play ();
				m_musicSource.volume = 0;
				m_musicSource.loop = loop;
			}

			// With no music source yet, for example after StopMusicPlayback, a pooled source is
			// taken through Play and given the music priority.
			while (m_musicSource == null)
			{
				// Assume that we changed levels
				m_musicSource = Play (Channel.Music, clips);
				m_musicSource.priority = GetChannelPriority (Channel.Music);
				m_musicSource.volume = 0;
				m_musicSource.loop = loop;

				yield return null;
			}

			// The new track fades in from 0 to 1 at the same rate, taking about a second.
			while (true)
			{
				m_musicSource.volume += Time.deltaTime;
				if (m_musicSource.volume >= 1)
					break;
				yield return null;
			}
		}

		private int GetChannelPriority (Channel channel)
		{
			switch (channel)
			{
			case AudioManager.Channel.Music:
				return 0;
			case AudioManager.Channel.UI:
				return 0;
			case AudioManager.Channel.SoundEffectsExplosion:
				return 128;
			case AudioManager.Channel.SoundEffectsImpact:
				return 255;
			default:
				return 128;
			}
		}

		private IEnumerator FadeMusicOut (AudioSource source)
		{
			while (true)
			{
				source.volume -= Time.deltaTime;
				if (source.volume <= 0)
				{
					source.Stop ();
					break;
				}
				yield return null;
			}
		}

		public AudioSource Play (Channel channel, AudioClip clip, float pitchChange = 0)
		{
			// Null clips are counted, and a warning is logged at most once every 5 s with the
			// number of null clips since the last warning.
			if (clip == null)
			{
				m_debugCounter++;
				if (m_debugLogTimer < Time.realtimeSinceStartup)
				{
					DebugWrapper.LogWarning ("No audio sent to audiomanager x " + m_debugCounter);
					m_debugLogTimer = Time.realtimeSinceStartup + 5.0f;
					m_debugCounter = 0;
				}
				return null;
			}

			if (m_clipPlayTimes.ContainsKey(clip.name) && m_clipPlayTimes[clip.name] > Time.realtimeSinceStartup)
				return null;

			if (!m_clipPlayTimes.ContainsKey(clip.name))
				m_clipPlayTimes.Add(clip.name, Time.realtimeSinceStartup + MIN_CLIP_PLAY_TIME_FROM_LAST);
			else
				m_clipPlayTimes[clip.name] = Time.realtimeSinceStartup + MIN_CLIP_PLAY_TIME_FROM_LAST;
			             
			// The first idle source is used. If every pooled source is playing, the sound is
			// dropped and null is returned.
			foreach (AudioSource source in m_sources)
			{
				if (!source.isPlaying)
				{
					source.clip = clip;
					source.outputAudioMixerGroup = m_mixerGroups [m_mixerChannels.IndexOf (channel)];
					source.Play ();
					source.name = "Playing: " + clip.name;
					source.loop = false;
					source.volume = 1;
					source.pitch = 1 + pitchChange;
					// In Unity a lower priority value means higher priority, so music and UI (0)
					// are the last to be cut and impacts (255) the first.
					source.priority = GetChannelPriority (channel);
					return source;
				}
			}
			return null;
		}

		public AudioSource Play (Channel channel, List<AudioClip> clips, float pitchChange = 0)
		{
			if (clips.Count > 0)
				return Play (channel, clips [UnityEngine.Random.Range (0, clips.Count)], pitchChange);
			return null;
		}

		internal void StartMusicPlayback ()
		{
			PlayMusic (m_lastMusicType, true);
		}

		internal void StopMusicPlayback ()
		{
			// The reference is cleared so the next FadeMusicIn takes a fresh pooled source.
			if (m_musicSource != null && m_musicSource.isPlaying)
			{
				m_musicSource.Stop ();
				m_musicSource = null;
			}
		}

		internal void SetSoundEnabled (bool enabled)
		{
			// 0 dB plays at full level and -80 dB is effectively silent. The value is set on the
			// mixer's exposed "masterVolume" parameter.
			m_masterMixer.SetFloat ("masterVolume", (enabled ? 0 : -80.0f));
		}
	}
}
