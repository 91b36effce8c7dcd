/*
 * Keeps a UILabel's text in sync with the string found under key. It refreshes when the object is
 * enabled and whenever StringManager raises OnLoadStrings.
 */
using UnityEngine;

public class Localizer : MonoBehaviour 
{
	public	string	key = "";

	UILabel label;

	void Awake()
	{
		label = GetComponent < UILabel >();
		StringManager.OnLoadStrings += ( OnLanguageChanged );
	}
	
	void OnEnable()
	{
		OnLanguageChanged();	
	}

	void OnDestroy()
	{
		StringManager.OnLoadStrings -= ( OnLanguageChanged );
	}
	
	void OnLanguageChanged ()
	{
		if (key != null && key.Length > 0)
		{
			string foundString = StringManager.GetString(key);
			
			if (foundString != null)
			{
				label.text = foundString;
			}
			else
			{
				label.text = "UNFOUND STRING";
			}
		}
	}
}
