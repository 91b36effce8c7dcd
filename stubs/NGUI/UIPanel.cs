// A small replacement for the NGUI UI library: a panel keeps its alpha and clip region; nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
	// The clip region in the panel's local space: centred on clipOffset, clipSize wide. A zero size clips nothing.
	public Vector2 clipOffset;
	public Vector2 clipSize;
	public Vector2 clipSoftness;

	float mAlpha = 1f;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	// Nothing is drawn, so there are no draw calls to mark, sort or rebuild.
	public void SetDirty()
	{
	}

	public void SortWidgets()
	{
	}

	public void RebuildAllDrawCalls()
	{
	}

	/// <summary>
	/// How far the panel must move so the local bounds min..max lie inside the clip region,
	/// less the soft edges when insideSoftness is set.
	/// </summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max, bool insideSoftness)
	{
		if (clipSize.x <= 0f || clipSize.y <= 0f)
		{
			return Vector3.zero;
		}
		Vector2 soft = insideSoftness ? clipSoftness : Vector2.zero;
		Vector2 half = clipSize * 0.5f - soft;
		return new Vector3(
			ConstrainOffset(min.x, max.x, clipOffset.x - half.x, clipOffset.x + half.x),
			ConstrainOffset(min.y, max.y, clipOffset.y - half.y, clipOffset.y + half.y), 0f);
	}

	static float ConstrainOffset(float contentMin, float contentMax, float areaMin, float areaMax)
	{
		if (contentMin < areaMin)
		{
			return areaMin - contentMin;
		}
		if (contentMax > areaMax)
		{
			return areaMax - contentMax;
		}
		return 0f;
	}
}
