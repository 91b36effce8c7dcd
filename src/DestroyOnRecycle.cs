/*
 * Marks a spawned object as dynamic and, once the base recycle logic has run, destroys its
 * GameObject immediately.
 */
using UnityEngine;

public class DestroyOnRecycle : SpawnObjectScriptBase 
{
	public override bool IsDynamic()
	{
		return true;
	}
	
	public override void RecycledIntoPool()
	{
		base.RecycledIntoPool();
		DestroyImmediate(gameObject);
	}
}
