// A small replacement for the NGUI UI library: widget bounds.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>
	/// The bounds, in relativeTo's local space, of the widgets under content (each a width by
	/// height rectangle centred on its transform); zero-size at content when it has none.
	/// </summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0)
		{
			return new Bounds(relativeTo.InverseTransformPoint(content.position), Vector3.zero);
		}
		bool first = true;
		Bounds b = new Bounds();
		foreach (UIWidget w in widgets)
		{
			float hx = w.width * 0.5f;
			float hy = w.height * 0.5f;
			for (int i = 0; i < 4; ++i)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? -hx : hx, (i & 2) == 0 ? -hy : hy, 0f);
				Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(corner));
				if (first)
				{
					b = new Bounds(p, Vector3.zero);
					first = false;
				}
				else
				{
					b.Encapsulate(p);
				}
			}
		}
		return b;
	}
}
