/*
 * Twists meshes around a root transform's forward axis, turning each vertex by an angle that
 * scales with its x position. OnEnable caches each object's original vertices and mesh width.
 * Update reapplies the twist only when twistValue changes and a root is set. SetTwist rebuilds
 * every vertex from the cached originals, so twists never accumulate.
 */
using UnityEngine;

public class TrailTwist : MonoBehaviour
{
	public GameObject[] twistObjects;

	private Vector3[][] origVertPos;

	private Vector3[][] newVertPos;

	private float[] origWidth;

	public Transform rootTransform;

	public MeshFilter[] newMeshes;

	public float twistValue;

	private float lastTwistVal;

	private void OnEnable()
	{
		// Writing meshFilter.mesh makes a per-object mesh copy, so the shared source mesh stays
		// untouched.
		origVertPos = new Vector3[twistObjects.Length][];
		newVertPos = new Vector3[twistObjects.Length][];
		newMeshes = new MeshFilter[twistObjects.Length];
		origWidth = new float[twistObjects.Length];
		for (int i = 0; i < twistObjects.Length; i++)
		{
			MeshFilter meshFilter = twistObjects[i].GetComponent<MeshFilter>();
			if (meshFilter != null)
			{
				newMeshes[i] = meshFilter;
				Vector3[] vertices = meshFilter.sharedMesh.vertices;
				// Width is the full x extent of the mesh bounds, used to turn a vertex's x into a
				// twist fraction.
				origWidth[i] = meshFilter.sharedMesh.bounds.extents.x * 2f;
				origVertPos[i] = new Vector3[vertices.Length];
				newVertPos[i] = new Vector3[vertices.Length];
				for (int j = 0; j < vertices.Length; j++)
				{
					origVertPos[i][j] = vertices[j];
				}
				meshFilter.mesh.vertices = origVertPos[i];
			}
		}
	}

	private void Update()
	{
		// lastTwistVal starts at 0, so a twistValue of 0 applies nothing.
		if (twistValue != lastTwistVal && rootTransform)
		{
			lastTwistVal = twistValue;
			SetTwist(twistValue);
		}
	}

	private void SetTwist(float twistVal)
	{
		for (int i = 0; i < twistObjects.Length; i++)
		{
			// Skips an object without a mesh filter and twists the later ones.
			if (origVertPos[i] == null)
			{
				Debug.Log("Couldn't find origVertPos for TrailTwist.origVertPos " + i);
				continue;
			}
			MeshFilter meshFilter = newMeshes[i];
			Transform trailTwistObj = twistObjects[i].transform;
			float width = origWidth[i];
			for (int j = 0; j < origVertPos[i].Length; j++)
			{
				Vector3 origVert = origVertPos[i][j];
				// With a width of 2 and twistVal 90, a vertex at x 1 turns 45 degrees and one at x
				// -1 turns -45.
				float twistPct = origVert.x / width;
				// Rotating in root space makes every object twist about the same root axis; the
				// result is converted back to the object's local space.
				Vector3 rootSpaceVert = rootTransform.InverseTransformPoint(trailTwistObj.TransformPoint(origVert));
				Quaternion twistRotation = Quaternion.AngleAxis(twistVal * twistPct, Vector3.forward);
				newVertPos[i][j] = twistRotation * rootSpaceVert;
				newVertPos[i][j] = trailTwistObj.InverseTransformPoint(rootTransform.TransformPoint(newVertPos[i][j]));
			}
			meshFilter.mesh.vertices = newVertPos[i];
		}
	}
}
