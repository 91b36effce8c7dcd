// Stands in for the Unity engine: colliders, Rigidbody and CharacterController (values are kept; nothing collides).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
			}
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		public override Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(radius * 2f, radius * 2f, radius * 2f);
				size[direction] = Mathf.Max(height, radius * 2f);
				return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
			}
		}
	}

	public class MeshCollider : Collider
	{
		public bool convex;
		public Mesh sharedMesh;

		public override Bounds bounds
		{
			get
			{
				if (sharedMesh == null)
				{
					return base.bounds;
				}
				Bounds local = sharedMesh.bounds;
				return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
			}
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public bool detectCollisions = true;
	}

	/// <summary>Moves its transform by each Move; nothing is in the way.</summary>
	public class CharacterController : Collider
	{
		public float height = 2f;
		public float radius = 0.5f;
		public Vector3 center;
		public bool detectCollisions = true;

		Vector3 m_Velocity;

		/// <summary>The last Move's motion divided by that frame's Time.deltaTime.</summary>
		public Vector3 velocity { get { return m_Velocity; } }

		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			float dt = Time.deltaTime;
			m_Velocity = dt > 0f ? motion / dt : Vector3.zero;
			return CollisionFlags.None;
		}

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(new Vector3(radius * 2f, height, radius * 2f), transform.lossyScale)); }
		}
	}

	/// <summary>Nothing collides here, so the engine never makes one; the fields are Unity's.</summary>
	public class ControllerColliderHit
	{
		public Collider collider { get; }
		public Vector3 point { get; }
		public Vector3 normal { get; }

		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}
}
