/*
 * Empty behaviour: its Start, Update and OnEnable hooks do nothing.
 */
using UnityEngine;


public class EnableTest : MonoBehaviour
{
	void Start()
	{
	}
	
	void Update()
	{
	}
	
	void OnEnable()
	{
	}

}
