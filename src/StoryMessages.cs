/*
 * Returns one randomly chosen built-in message, resolved through StringManager.GetString.
 */
using UnityEngine;

public class StoryMessages : MonoBehaviour
{
	public string[] BuiltInMessages;

	public string GetRandomMessage()
	{
		return StringManager.GetString( BuiltInMessages[ Random.Range( 0, BuiltInMessages.Length ) ], true );
	}
}
