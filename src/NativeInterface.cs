using UnityEngine;

/// <summary>
/// Holds no behaviour; DoNativeInit is an empty hook callable without an instance.
/// </summary>
public class NativeInterface : MonoBehaviour
{
	// Use this for initialization
	void Start ( )
	{	
	}
	
	// Update is called once per frame
	void Update ( )
	{
	
	}

	public static void DoNativeInit() {}
}
