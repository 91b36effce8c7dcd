// A small replacement for the NGUI UI library: a text input keeps its value and shows it in its label.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;

	string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			mValue = value ?? "";
			if (label != null)
			{
				label.text = mValue;
			}
		}
	}
}
