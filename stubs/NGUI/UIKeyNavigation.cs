// A small replacement for the NGUI UI library: the objects that the controller moves the selection to.
using UnityEngine;

public class UIKeyNavigation : MonoBehaviour
{
	public enum Constraint
	{
		None,
		Explicit,
	}

	// Only the explicit links below are followed.
	public Constraint constraint = Constraint.None;

	public GameObject onUp;
	public GameObject onDown;
	public GameObject onLeft;
	public GameObject onRight;
}
