// Stands in for the Unity engine: Mesh (vertex data is kept and combined; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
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
			m_SubMeshes = new List<int[]>();
			foreach (int[] tris in source.m_SubMeshes)
			{
				m_SubMeshes.Add((int[])tris.Clone());
			}
			m_Bounds = source.m_Bounds;
			name = source.name;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		/// <summary>All sub-meshes' triangles, one after the other.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] tris in m_SubMeshes)
				{
					all.AddRange(tris);
				}
				return all.ToArray();
			}
			set
			{
				m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
				RecalculateBounds();
			}
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_SubMeshes = new List<int[]> { new int[0] };
			m_Bounds = new Bounds();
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

		/// <summary>Appends each instance's mesh moved by its matrix; merged into one sub-mesh, or one sub-mesh each.</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
		{
			List<Vector3> verts = new List<Vector3>();
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null)
				{
					continue;
				}
				int offset = verts.Count;
				Matrix4x4 m = useMatrices ? ci.transform : Matrix4x4.identity;
				foreach (Vector3 v in ci.mesh.m_Vertices)
				{
					verts.Add(m.MultiplyPoint3x4(v));
				}
				int[] src = ci.subMeshIndex < ci.mesh.m_SubMeshes.Count ? ci.mesh.m_SubMeshes[ci.subMeshIndex] : new int[0];
				int[] tris = new int[src.Length];
				for (int i = 0; i < src.Length; i++)
				{
					tris[i] = src[i] + offset;
				}
				if (mergeSubMeshes)
				{
					merged.AddRange(tris);
				}
				else
				{
					subs.Add(tris);
				}
			}
			if (mergeSubMeshes)
			{
				subs.Add(merged.ToArray());
			}
			m_Vertices = verts.ToArray();
			m_SubMeshes = subs.Count > 0 ? subs : new List<int[]> { new int[0] };
			RecalculateBounds();
		}
	}
}
