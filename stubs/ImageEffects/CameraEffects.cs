// Stands in for the Standard Assets camera effects (screen overlay, bloom, antialiasing): their settings are kept, nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ScreenOverlay : MonoBehaviour
	{
		public float intensity = 1.0f;
		public Texture2D texture;
	}

	public class BloomOptimized : MonoBehaviour
	{
	}

	public class Antialiasing : MonoBehaviour
	{
	}
}
