// Stands in for the Unity engine: Time, driven by Engine.Step (never by the wall clock).
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time;
		internal static double s_Unscaled;
		internal static double s_FixedTime;
		internal static double s_LevelLoad;
		internal static float s_Delta;
		internal static float s_UnscaledDelta;
		internal static int s_Frame;
		internal static bool s_InFixed;
		static float s_TimeScale = 1f;
		const float FixedDelta = 0.02f;

		/// <summary>Scaled time; inside FixedUpdate, the fixed time, as in Unity.</summary>
		public static float time
		{
			get { return (float)(s_InFixed ? s_FixedTime : s_Time); }
		}

		public static float deltaTime
		{
			get { return s_InFixed ? FixedDelta : s_Delta; }
		}

		public static float unscaledTime
		{
			get { return (float)s_Unscaled; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_UnscaledDelta; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)s_Unscaled; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)(s_Time - s_LevelLoad); }
		}

		/// <summary>
		/// Read-only here and fixed at 0.02 seconds, unlike Unity, where fixedDeltaTime can be set
		/// to change the fixed step.
		/// </summary>
		public static float fixedDeltaTime
		{
			get { return FixedDelta; }
		}

		public static int frameCount
		{
			get { return s_Frame; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value; }
		}

		internal static void BeginFrame(float dt)
		{
			s_Frame++;
			s_UnscaledDelta = dt;
			s_Unscaled += dt;
			s_Delta = dt * s_TimeScale;
			s_Time += s_Delta;
		}

		internal static void Reset()
		{
			s_Time = s_Unscaled = s_FixedTime = s_LevelLoad = 0;
			s_Delta = s_UnscaledDelta = 0f;
			s_Frame = 0;
			s_InFixed = false;
			s_TimeScale = 1f;
		}
	}
}
