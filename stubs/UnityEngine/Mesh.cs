// Stands in for the Unity engine: Mesh (vertices are kept and combined; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Bounds m_Bounds;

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
			name = source.name;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				b.Encapsulate(m_Vertices[i]);
			}
			m_Bounds = b;
		}

		/// <summary>Takes each instance's vertices moved by its matrix (triangles and sub-meshes are not kept).</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
		{
			List<Vector3> verts = new List<Vector3>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
				{
					continue;
				}
				foreach (Vector3 v in ci.mesh.m_Vertices)
				{
					verts.Add(ci.transform.MultiplyPoint3x4(v));
				}
			}
			m_Vertices = verts.ToArray();
			RecalculateBounds();
		}
	}
}
