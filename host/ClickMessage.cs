using UnityEngine;

/// <summary>
/// A button's wiring in the scene to a handler of another object, such as its screen: a click sends
/// the handler the clicked object, so a list row's handler knows the row.
/// </summary>
public class ClickMessage : MonoBehaviour
{
	public GameObject target;
	public string handler;

	void OnClick()
	{
		target.SendMessage(handler, gameObject);
	}
}
