// Stands in for the Unity engine: Mesh (vertices are kept and combined, each combined mesh a part with its own box; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Bounds m_Bounds;
		// Where each combined part's vertices end, and the box around each part.
		int[] m_PartEnds = new int[0];
		internal Bounds[] m_Parts = new Bounds[0];

		// The mesh filter whose `mesh` copy this is, if any.
		internal MeshFilter m_Owner;

		public Mesh()
		{
			name = "";
		}

		internal Mesh(Mesh source)
		{
			m_Vertices = source.vertices;
			m_Bounds = source.m_Bounds;
			m_PartEnds = source.m_PartEnds;
			m_Parts = source.m_Parts;
			name = source.name;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				Vector3[] old = m_Vertices;
				m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				if (m_Vertices.Length != old.Length)
				{
					m_PartEnds = new int[0];
				}
			}
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
		}

		public void RecalculateBounds()
		{
			m_Bounds = BoundsOf(0, m_Vertices.Length);
			m_Parts = new Bounds[m_PartEnds.Length];
			for (int i = 0; i < m_Parts.Length; i++)
			{
				m_Parts[i] = BoundsOf(i > 0 ? m_PartEnds[i - 1] : 0, m_PartEnds[i]);
			}
		}

		Bounds BoundsOf(int start, int end)
		{
			if (end <= start)
			{
				return new Bounds();
			}
			Bounds b = new Bounds(m_Vertices[start], Vector3.zero);
			for (int i = start + 1; i < end; i++)
			{
				b.Encapsulate(m_Vertices[i]);
			}
			return b;
		}

		/// <summary>Takes each instance's vertices moved by its matrix, each instance (or each of its parts) a part (triangles and sub-meshes are not kept).</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
		{
			List<Vector3> verts = new List<Vector3>();
			List<int> ends = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
				{
					continue;
				}
				foreach (int end in ci.mesh.m_PartEnds)
				{
					ends.Add(verts.Count + end);
				}
				foreach (Vector3 v in ci.mesh.m_Vertices)
				{
					verts.Add(ci.transform.MultiplyPoint3x4(v));
				}
				if (verts.Count > (ends.Count > 0 ? ends[ends.Count - 1] : 0))
				{
					ends.Add(verts.Count);
				}
			}
			m_Vertices = verts.ToArray();
			m_PartEnds = ends.ToArray();
			RecalculateBounds();
		}
	}
}
