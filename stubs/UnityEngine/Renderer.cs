// Stands in for the Unity engine: renderers, mesh filters and text meshes (values are kept; nothing is drawn).
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;
		bool m_HasMaterial;

		public bool enabled = true;

		// A renderer without a material gets a blank one, as missing art does here.
		public Material sharedMaterial
		{
			get
			{
				if (!m_HasMaterial)
				{
					sharedMaterial = Material.Blank();
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				m_HasMaterial = true;
			}
		}

		/// <summary>This renderer's own copy of its material, made on first use as in Unity.</summary>
		public Material material
		{
			get
			{
				Material m = sharedMaterial;
				if (m != null && m.m_Owner != this)
				{
					string baseName = m.name;
					m = new Material(m);
					m.name = baseName + " (Instance)";
					m.m_Owner = this;
					m_Material = m;
				}
				return m;
			}
			set { sharedMaterial = value; }
		}

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class MeshRenderer : Renderer
	{
		public override Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null)
				{
					return base.bounds;
				}
				return WorldBounds(transform, filter.sharedMesh.bounds);
			}
		}

		// The world-space box around a local box, through the transform's matrix.
		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Bounds b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
			Vector3 e = local.extents;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = local.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
				b.Encapsulate(m.MultiplyPoint3x4(corner));
			}
			return b;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		/// <summary>This filter's own copy of its mesh, made on first use as in Unity.</summary>
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
				{
					sharedMesh = new Mesh();
					sharedMesh.m_Owner = this;
				}
				else if (sharedMesh.m_Owner != this)
				{
					Mesh copy = new Mesh(sharedMesh);
					copy.name = sharedMesh.name + " Instance";
					copy.m_Owner = this;
					sharedMesh = copy;
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
			}
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];

		public float startWidth = 1f;
		public float endWidth = 1f;

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_Positions[index] = position;
		}
	}

	public class TrailRenderer : Renderer
	{
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}
}
