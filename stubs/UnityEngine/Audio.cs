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
		float m_StartTime;

		float Elapsed
		{
			get { return (Time.unscaledTime - m_StartTime) * Mathf.Abs(pitch); }
		}

		float ClipLength { get { return clip != null ? clip.length : 0f; } }

		public bool isPlaying
		{
			get { return m_Playing && clip != null && (loop || Elapsed < ClipLength); }
		}

		public void Play()
		{
			m_Playing = true;
			m_StartTime = Time.unscaledTime;
		}

		public void Stop()
		{
			m_Playing = false;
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
