// Stands in for the Unity engine: Screen, Resolution, QualitySettings, RenderSettings, SystemInfo, Cursor, ScreenCapture (values are kept;
// the screen's size and mode and the quality level are kept in PlayerPrefs across starts, as the player keeps them).
using System.IO;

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

	/// <summary>A 1280x720 window on a 1920x1080 desktop, until another size or mode is chosen.</summary>
	public static class Screen
	{
		const string WidthKey = "Screenmanager Resolution Width";
		const string HeightKey = "Screenmanager Resolution Height";
		const string FullScreenKey = "Screenmanager Fullscreen mode";
		static readonly Resolution s_Desktop = Make(1920, 1080);

		static Resolution Make(int width, int height)
		{
			Resolution r = new Resolution();
			r.width = width;
			r.height = height;
			r.refreshRate = 60;
			return r;
		}

		public static int width { get { return PlayerPrefs.GetInt(WidthKey, 1280); } }
		public static int height { get { return PlayerPrefs.GetInt(HeightKey, 720); } }

		public static bool fullScreen
		{
			get { return PlayerPrefs.GetInt(FullScreenKey, 0) == 1; }
			set { PlayerPrefs.Set(FullScreenKey, value ? 1 : 0); }
		}

		/// <summary>The desktop's resolution in a window; the screen's own when full screen.</summary>
		public static Resolution currentResolution
		{
			get { return fullScreen ? Make(width, height) : s_Desktop; }
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { Make(800, 600), Make(1024, 768), Make(1280, 720), Make(1366, 768), Make(1600, 900), Make(1920, 1080) }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			PlayerPrefs.Set(WidthKey, width);
			PlayerPrefs.Set(HeightKey, height);
			fullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		const string LevelKey = "UnityGraphicsQuality";

		public static float shadowDistance = 150f;
		public static int vSyncCount = 1;

		public static string[] names { get { return (string[])s_Names.Clone(); } }

		public static int GetQualityLevel()
		{
			return PlayerPrefs.GetInt(LevelKey, s_Names.Length - 1);
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			PlayerPrefs.Set(LevelKey, Mathf.Clamp(index, 0, s_Names.Length - 1));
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
		/// <summary>Nothing is drawn: a blank image of the screen's size, times superSize, is written as a PNG file.</summary>
		public static void CaptureScreenshot(string filename, int superSize = 1)
		{
			File.WriteAllBytes(filename, new Texture2D(Screen.width * superSize, Screen.height * superSize).EncodeToPNG());
		}
	}
}
