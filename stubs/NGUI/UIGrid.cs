// A small replacement for the NGUI UI library: lays its active children out in cells, in child order.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>
	/// Fills rows of maxPerLine cells (one row if 0), left to right and top to bottom.
	/// </summary>
	public void Reposition()
	{
		int line = 0;
		int cell = 0;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf)
			{
				continue;
			}
			t.localPosition = new Vector3(cellWidth * cell, -cellHeight * line, t.localPosition.z);
			if (++cell >= maxPerLine && maxPerLine > 0)
			{
				cell = 0;
				++line;
			}
		}
	}
}
