// Stands in for the Unity engine: Physics. Casts and moves test the boxes around the colliders (a merged mesh keeps
// a box for each of its parts); there are no bodies, forces or exact shapes.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		// Every collider made, destroyed ones dropped at the end of each frame.
		internal static readonly List<Collider> s_Colliders = new List<Collider>();
		static readonly List<Bounds> s_Boxes = new List<Bounds>();

		public static Vector3 gravity
		{
			get { return new Vector3(0f, -9.81f, 0f); }
		}

		/// <summary>Layer pairs are not kept: every layer collides with every other.</summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Sweep(origin, Vector3.zero, direction.normalized, maxDistance, layerMask, true, null, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(start, end - start, out hit, (end - start).magnitude, layerMask);
		}

		/// <summary>The sphere is swept as the box around it.</summary>
		public static bool SphereCast(Ray ray, float radius)
		{
			RaycastHit hit;
			return Sweep(ray.origin, new Vector3(radius, radius, radius), ray.direction, Mathf.Infinity, DefaultRaycastLayers, true, null, out hit);
		}

		/// <summary>
		/// The nearest collider box that a box of these extents meets when moved from origin along dir (a unit vector)
		/// for maxDistance; a box that it already overlaps is not met. The hit's point is on the met box.
		/// </summary>
		internal static bool Sweep(Vector3 origin, Vector3 extents, Vector3 dir, float maxDistance, int layerMask, bool triggers, Collider skip, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			float nearest = maxDistance;
			bool found = false;
			foreach (Collider c in s_Colliders)
			{
				if (c == skip || (layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && !triggers || !c.Collides)
				{
					continue;
				}
				float enter, exit;
				int axis;
				Bounds all = c.bounds;
				if (!Slab(Grow(all, extents), origin, dir, out enter, out exit, out axis) || exit < 0f || enter > nearest)
				{
					continue;
				}
				s_Boxes.Clear();
				c.GetBoxes(s_Boxes);
				foreach (Bounds box in s_Boxes)
				{
					if (Slab(Grow(box, extents), origin, dir, out enter, out exit, out axis) && enter >= 0f && enter <= nearest)
					{
						Vector3 normal = Vector3.zero;
						normal[axis] = dir[axis] > 0f ? -1f : 1f;
						Vector3 point = Vector3.Max(box.min, Vector3.Min(box.max, origin + dir * enter));
						hitInfo = new RaycastHit(point, normal, enter, c);
						nearest = enter;
						found = true;
					}
				}
			}
			return found;
		}

		/// <summary>The triggers whose boxes the box overlaps.</summary>
		internal static List<Collider> Triggers(Bounds area, Collider skip)
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in s_Colliders)
			{
				if (!c.isTrigger || c == skip || !c.Collides || !Overlaps(c.bounds, area))
				{
					continue;
				}
				s_Boxes.Clear();
				c.GetBoxes(s_Boxes);
				if (s_Boxes.Exists(box => Overlaps(box, area)))
				{
					list.Add(c);
				}
			}
			return list;
		}

		static Bounds Grow(Bounds box, Vector3 extents)
		{
			return new Bounds(box.center, box.size + extents * 2f);
		}

		static bool Overlaps(Bounds a, Bounds b)
		{
			Vector3 min = Vector3.Max(a.min, b.min);
			Vector3 max = Vector3.Min(a.max, b.max);
			return min.x <= max.x && min.y <= max.y && min.z <= max.z;
		}

		/// <summary>Where a line through origin along dir enters and leaves the box, and the axis of the face it enters by.</summary>
		static bool Slab(Bounds box, Vector3 origin, Vector3 dir, out float enter, out float exit, out int axis)
		{
			enter = float.NegativeInfinity;
			exit = float.PositiveInfinity;
			axis = 0;
			Vector3 min = box.min;
			Vector3 max = box.max;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(dir[i]) < 1e-6f)
				{
					if (origin[i] < min[i] || origin[i] > max[i])
					{
						return false;
					}
					continue;
				}
				float near = ((dir[i] > 0f ? min[i] : max[i]) - origin[i]) / dir[i];
				float far = ((dir[i] > 0f ? max[i] : min[i]) - origin[i]) / dir[i];
				if (near > enter)
				{
					enter = near;
					axis = i;
				}
				exit = Mathf.Min(exit, far);
			}
			return enter <= exit;
		}
	}

	public struct RaycastHit
	{
		internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
		{
			this.point = point;
			this.normal = normal;
			this.distance = distance;
			this.collider = collider;
		}

		public Vector3 point { get; }
		public Vector3 normal { get; }
		public float distance { get; }
		public Collider collider { get; }
	}

	public enum CollisionFlags
	{
		None = 0
	}
}
