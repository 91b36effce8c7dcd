// Stands in for the Unity engine: audio (clips and sources keep their values; nothing sounds).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	public enum AudioSpeakerMode
	{
		Stereo = 2
	}

	public static class AudioSettings
	{
		public static AudioSpeakerMode speakerMode = AudioSpeakerMode.Stereo;
	}

	public class AudioListener : Behaviour
	{
		public static bool pause;
		public static float volume = 1f;
	}

	/// <summary>
	/// A source plays its clip for the clip's length (scaled by pitch, in unscaled time), or forever
	/// when looping, unless stopped or paused. Nothing sounds.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public float spatialBlend;
		public float dopplerLevel = 1f;
		public int priority = 128;
		public bool ignoreListenerVolume;
		public float minDistance = 1f;
		public float maxDistance = 500f;

		bool m_Playing;
		bool m_Paused;
		float m_StartTime;
		float m_PausedAt;

		float Elapsed
		{
			get { return (m_Paused ? m_PausedAt : Time.unscaledTime - m_StartTime) * Mathf.Abs(pitch); }
		}

		float ClipLength { get { return clip != null ? clip.length : 0f; } }

		public bool isPlaying
		{
			get { return m_Playing && !m_Paused && clip != null && (loop || Elapsed < ClipLength); }
		}

		public void Play()
		{
			m_Playing = true;
			m_Paused = false;
			m_StartTime = Time.unscaledTime;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
		}

		public void Pause()
		{
			if (m_Playing && !m_Paused)
			{
				m_PausedAt = Time.unscaledTime - m_StartTime;
				m_Paused = true;
			}
		}

		/// <summary>A one-shot does not change the source's clip or play state.</summary>
		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}
	}
}
