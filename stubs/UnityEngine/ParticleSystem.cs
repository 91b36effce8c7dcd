// Stands in for the Unity engine: ParticleSystem (play state and time are kept; no particles are made).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool m_Playing;
		bool m_Paused;

		public float time;

		public bool isPlaying { get { return m_Playing && !m_Paused; } }
		public bool isPaused { get { return m_Paused; } }
		public bool isStopped { get { return !m_Playing && !m_Paused; } }
		public void Play(bool withChildren = true)
		{
			m_Playing = true;
			m_Paused = false;
			ForChildren(withChildren, p => { p.m_Playing = true; p.m_Paused = false; });
		}

		public void Stop(bool withChildren = true)
		{
			m_Playing = false;
			m_Paused = false;
			time = 0f;
			ForChildren(withChildren, p => { p.m_Playing = false; p.m_Paused = false; p.time = 0f; });
		}

		public void Pause(bool withChildren = true)
		{
			m_Paused = true;
			ForChildren(withChildren, p => p.m_Paused = true);
		}

		public void Clear(bool withChildren = true)
		{
		}

		/// <summary>Moves time on by t (from 0 when restarting) and leaves the system paused, as Unity does.</summary>
		public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
		{
			time = restart ? t : time + t;
			m_Playing = true;
			m_Paused = true;
			ForChildren(withChildren, p => { p.time = restart ? t : p.time + t; p.m_Playing = true; p.m_Paused = true; });
		}

		void ForChildren(bool withChildren, System.Action<ParticleSystem> action)
		{
			if (!withChildren)
			{
				return;
			}
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
			{
				if (p != this)
				{
					action(p);
				}
			}
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}
}
