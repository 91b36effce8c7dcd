// Stands in for the Unity engine: renderers, mesh filters and text meshes (values are kept; nothing is drawn).
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];

		public bool enabled = true;
		public bool receiveShadows = true;
		public int sortingOrder;

		// A renderer without a material gets a blank one, as missing art does here.
		public Material sharedMaterial
		{
			get
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[] { Material.Blank() };
				}
				return m_Materials[0];
			}
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		/// <summary>This renderer's own copy of its first material, made on first use as in Unity.</summary>
		public Material material
		{
			get { return OwnCopy(0); }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
				{
					OwnCopy(i);
				}
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		Material OwnCopy(int index)
		{
			if (index == 0 && sharedMaterial == null)
			{
				return null;
			}
			if (m_Materials.Length <= index)
			{
				return null;
			}
			Material m = m_Materials[index];
			if (m != null && m.m_Owner != this)
			{
				string baseName = m.name;
				m = new Material(m);
				m.name = baseName + " (Instance)";
				m.m_Owner = this;
				m_Materials[index] = m;
			}
			return m;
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
		public bool useWorldSpace = true;

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { System.Array.Resize(ref m_Positions, value); }
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_Positions[index] = position;
		}

		public void SetPositions(Vector3[] positions)
		{
			for (int i = 0; i < positions.Length && i < m_Positions.Length; i++)
			{
				m_Positions[i] = positions[i];
			}
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
		public float startWidth = 1f;
		public float endWidth = 1f;
		public bool emitting = true;
		public bool autodestruct;

		public void Clear()
		{
		}
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
		public float characterSize = 1f;
		public TextAnchor anchor;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}
}
