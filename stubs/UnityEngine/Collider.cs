// Stands in for the Unity engine: colliders, Rigidbody and CharacterController. Each collider is the box around its
// shape (Physics.cs); a CharacterController's Move stops at the first solid box in its way and slides along it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		/// <summary>The boxes that casts and moves test.</summary>
		internal virtual void GetBoxes(List<Bounds> boxes)
		{
			boxes.Add(bounds);
		}

		/// <summary>Enabled, in the scene, and its body (if any, up the tree) detects collisions.</summary>
		internal virtual bool Collides
		{
			get
			{
				if (!enabled || m_Destroyed || !gameObject.activeInHierarchy)
				{
					return false;
				}
				for (Transform t = transform; (object)t != null; t = t.m_Parent)
				{
					Rigidbody body = t.m_GameObject.GetComponent<Rigidbody>();
					if ((object)body != null)
					{
						return body.detectCollisions;
					}
				}
				return true;
			}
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
				return sharedMesh == null ? base.bounds : MeshRenderer.WorldBounds(transform, sharedMesh.bounds);
			}
		}

		/// <summary>A merged mesh's parts each have their own box.</summary>
		internal override void GetBoxes(List<Bounds> boxes)
		{
			if (sharedMesh == null || sharedMesh.m_Parts.Length < 2)
			{
				base.GetBoxes(boxes);
				return;
			}
			foreach (Bounds part in sharedMesh.m_Parts)
			{
				boxes.Add(MeshRenderer.WorldBounds(transform, part));
			}
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;

		// A run-time value: Instantiate does not copy it.
		[System.NonSerialized]
		public bool detectCollisions = true;
	}

	/// <summary>
	/// Each Move sweeps the controller's box along the motion: it stops at the first solid collider, sends
	/// OnControllerColliderHit, and slides the rest along that face. Triggers that the moved box newly overlaps get
	/// OnTriggerEnter with this collider, and this object gets it with each trigger.
	/// </summary>
	public class CharacterController : Collider
	{
		// How far a stop keeps from the face it meets.
		const float SKIN = 0.01f;

		public float height = 2f;
		public float radius = 0.5f;
		public Vector3 center;
		public bool detectCollisions = true;

		Vector3 m_Velocity;
		[System.NonSerialized]
		List<Collider> m_Triggers = new List<Collider>();

		/// <summary>The last Move's travel divided by that frame's Time.deltaTime.</summary>
		public Vector3 velocity { get { return m_Velocity; } }

		internal override bool Collides
		{
			get { return detectCollisions && base.Collides; }
		}

		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 start = transform.position;
			Bounds swept = bounds;
			// A stop and two slides at most.
			for (int i = 0; i < 3 && motion.sqrMagnitude > SKIN * SKIN; i++)
			{
				Bounds box = bounds;
				float length = motion.magnitude;
				Vector3 dir = motion / length;
				RaycastHit hit;
				if (!Physics.Sweep(box.center, box.extents, dir, length, ~0, false, this, out hit))
				{
					transform.position += motion;
					break;
				}
				float travel = Mathf.Max(0f, hit.distance - SKIN);
				transform.position += dir * travel;
				Engine.SendMessageTo(gameObject, "OnControllerColliderHit", new ControllerColliderHit(hit));
				motion = dir * (length - travel);
				motion -= hit.normal * Vector3.Dot(motion, hit.normal);
			}
			swept.Encapsulate(bounds);
			List<Collider> touching = Physics.Triggers(swept, this);
			foreach (Collider trigger in touching)
			{
				if (!m_Triggers.Contains(trigger))
				{
					Engine.SendMessageTo(trigger.gameObject, "OnTriggerEnter", this);
					Engine.SendMessageTo(gameObject, "OnTriggerEnter", trigger);
				}
			}
			m_Triggers = touching;
			float dt = Time.deltaTime;
			m_Velocity = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
			return CollisionFlags.None;
		}

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(new Vector3(radius * 2f, height, radius * 2f), transform.lossyScale)); }
		}
	}

	public class ControllerColliderHit
	{
		internal ControllerColliderHit(RaycastHit hit)
		{
			collider = hit.collider;
			point = hit.point;
			normal = hit.normal;
		}

		public Collider collider { get; }
		public Vector3 point { get; }
		public Vector3 normal { get; }

		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}
}
