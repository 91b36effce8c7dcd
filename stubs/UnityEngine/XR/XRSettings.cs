// Stands in for the Unity engine: UnityEngine.XR (no headset here: nothing is loaded or enabled).
namespace UnityEngine.XR
{
	public static class XRSettings
	{
		/// <summary>Stays false: with no device loaded, XR cannot be turned on.</summary>
		public static bool enabled
		{
			get { return false; }
			set { }
		}

		public static string loadedDeviceName { get { return ""; } }
	}
}
