// Stands in for the Unity engine: ParticleSystem (its time is kept; no particles are made).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float time;

		public void Play()
		{
		}

		/// <summary>Restarts at time t; nothing is simulated.</summary>
		public void Simulate(float t, bool withChildren)
		{
			time = t;
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}
}
