// Stands in for the Unity engine: Physics. There is no physics world here: casts hit nothing.
namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static Vector3 gravity
		{
			get { return new Vector3(0f, -9.81f, 0f); }
		}

		/// <summary>Nothing collides here, so there is nothing to ignore.</summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			return false;
		}

		public static bool SphereCast(Ray ray, float radius)
		{
			return false;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; }
		public float distance { get; }
		public Collider collider { get; }
	}

	public enum CollisionFlags
	{
		None = 0
	}
}
