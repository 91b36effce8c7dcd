// Stands in for the Unity engine: Application, as a released Linux player sees it.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum SystemLanguage
	{
		English = 10
	}

	public static class Application
	{
		public static bool runInBackground;

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		/// <summary>The player settings' bundle version (GameState.VersionString).</summary>
		public static string version
		{
			get { return "1.51"; }
		}

		/// <summary>The folder GAME_DATA_DIR names (created if missing), else ./PlayerData.</summary>
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
				}
				dir = Path.GetFullPath(dir);
				Directory.CreateDirectory(dir);
				return dir.Replace('\\', '/');
			}
		}

		public static string dataPath
		{
			get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/'); }
		}

		/// <summary>Reachable only when GAME_NET_REDIRECT points the servers at this machine.</summary>
		public static NetworkReachability internetReachability
		{
			get { return WebRequests.Redirect == null ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		/// <summary>No browser: the URL is logged.</summary>
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}
	}
}
