using UnityEngine;

/// <summary>
/// A button's click as the scene wires it to a handler: the click calls the handler on the target with the
/// button's object, as NGUI's button message does. Its fields are kept in the copies of a list's item.
/// </summary>
public class ButtonMessage : MonoBehaviour
{
	public MonoBehaviour target;
	public string functionName;

	void OnClick()
	{
		target.SendMessage(functionName, gameObject);
	}
}
