// Stands in for the Unity engine: Screen, Resolution, QualitySettings, RenderSettings, SystemInfo, Cursor, ScreenCapture (values are kept).

namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	/// <summary>A 1280x720 window on a 1920x1080 desktop.</summary>
	public static class Screen
	{
		static int s_Width = 1280;
		static int s_Height = 720;
		static bool s_FullScreen;
		static readonly Resolution s_Desktop = Make(1920, 1080);

		static Resolution Make(int width, int height)
		{
			Resolution r = new Resolution();
			r.width = width;
			r.height = height;
			r.refreshRate = 60;
			return r;
		}

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }

		public static bool fullScreen
		{
			get { return s_FullScreen; }
			set { s_FullScreen = value; }
		}

		/// <summary>The desktop's resolution in a window; the screen's own when full screen.</summary>
		public static Resolution currentResolution
		{
			get { return s_FullScreen ? Make(s_Width, s_Height) : s_Desktop; }
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { Make(800, 600), Make(1024, 768), Make(1280, 720), Make(1366, 768), Make(1600, 900), Make(1920, 1080) }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = width;
			s_Height = height;
			s_FullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_Level = s_Names.Length - 1;

		public static float shadowDistance = 150f;
		public static int vSyncCount = 1;

		public static string[] names { get { return (string[])s_Names.Clone(); } }

		public static int GetQualityLevel()
		{
			return s_Level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
		}
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity = 0.01f;
		public static Color ambientSkyColor = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Material skybox;
	}

	public static class SystemInfo
	{
		public static int graphicsShaderLevel { get { return 50; } }
	}

	public static class Cursor
	{
		public static bool visible = true;
	}

	public static class ScreenCapture
	{
		/// <summary>Nothing is drawn, so no file is written.</summary>
		public static void CaptureScreenshot(string filename, int superSize = 1)
		{
		}
	}
}
