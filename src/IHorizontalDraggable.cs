using UnityEngine;

/// <summary>
/// A view that can be dragged sideways.
/// </summary>
public interface IHorizontalDraggable
{
	void UpdateOffset(Vector3 offset);
}
