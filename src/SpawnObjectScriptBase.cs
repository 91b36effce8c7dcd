/*
 * Base component for pooled spawnable objects. It caches the object's transform, renderers and
 * colliders on first setup, toggles them when the object is shown or hidden, and passes spawn and
 * recycle events down the childSpawnables tree. Recycling runs depth-first, children before their
 * parent. Each recycled object then tells every object registered through AddNotifyOnRecycle, and
 * those with recycleSelfWhenParentRecycled set hand themselves back to the spawn manager, which
 * continues the chain. Most other members are virtual hooks whose base versions do nothing or
 * return defaults.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

// used for serialization, in lieu of a straight MagiObject reference
[System.Serializable]
public class SpawnObjectSerializedInfo
{
};

public class SpawnObjectScriptBase : MonoBehaviour {

	// setup by the child script for easy access
	public Renderer[] childRenderers;
	public Collider[] childColliders;

	// set after we are "Setup()"
	public Transform myTransform;
	public bool noWhizBySound;
	/// <summary>
	/// Read only by NotifyParentWasRecycled; while false, a recycled parent's notification is
	/// ignored.
	/// </summary>
	[NonSerialized]		public bool recycleSelfWhenParentRecycled = false;

/// FLAGS
	public float radius;
	public bool bIsDynamic = false;
	public float complexity = 0.0f;
	public bool	bCombineChildren = false;
	public bool noEarlyCull = false;
	[NonSerialized]		public string GE_SpawnID;
	public MovementManager.MovementInstance moveInstanceParms;
///
	// only when we're a minion
	public SpawnObjectScriptBase[]	childSpawnables;
	/// <summary>
	/// Created lazily by AddNotifyOnRecycle and emptied by RecycledIntoPool after its listeners are
	/// notified.
	/// </summary>
	[NonSerialized]		public List<SpawnObjectScriptBase> notifyOnRecycleList = null;
	public bool recycled = false;

	public virtual SpawnObjectSerializedInfo GetPrimitiveData()
	{
		return null;
	}

	public virtual bool IsDynamic()
	{
		// The base answer is false and does not read bIsDynamic; the method is virtual so a
		// derived script can report otherwise.
		return false;
	}

	public virtual void OnSpawnedInWorld()
	{
		// childSpawnables itself must be non-null here; null entries in it are skipped, and each
		// child recurses into its own children.
		for( int i = 0; i < childSpawnables.Length; i++ )
		{
			if( childSpawnables[i] )
			{
				childSpawnables[i].OnSpawnedInWorld();
			}
		}
	}

	public virtual void SetPrimitiveData( SpawnObjectSerializedInfo info ) {}
	public virtual void DataChanged() {}
	public virtual bool DrawGUI()	{ return false; }
	/// <summary>
	/// -1 means no class has been assigned, and NotifyParentWasRecycled will not recycle an object
	/// in that state.
	/// </summary>
	public int classIdx = -1;
	[NonSerialized]	public int spawnedChunkIdx = -1;

/// CALLS
	public virtual void SetupSpawnTemplate() {}
	// called on first spawn (through an initialize function)
	public virtual void SetupSpawnable()
	{
		// The cache is filled only once: after myTransform is set, later calls keep the renderer
		// and collider arrays found the first time.
		if( !myTransform)
		{
			myTransform = transform;
			childRenderers	= gameObject.GetComponentsInChildren<Renderer>();
			childColliders	= gameObject.GetComponentsInChildren<Collider>();
		}
	}

	// called the very first time
	public virtual void SetupTemplate_WorldLoaded() {}

	public void SetSpawnableActive_Collision( bool active )
	{
		for( int i = 0; i < childColliders.Length; i++ )
		{
			childColliders[i].enabled = active;
		}
	}

	public void SetSpawnableActive_Renderers( bool active )
	{
		if( childRenderers == null )
		{ 
			Debug.LogError("No child renderers array for: " + gameObject.name );
		} 

		for( int i = 0; i < childRenderers.Length; i++ )
		{
			if( childRenderers[i] )
			{
				childRenderers[i].enabled = active;
			}
		}
	}

	public virtual void SetSpawnableActive( bool active )
	{
		// Activation turns the GameObject on before its colliders, and deactivation turns
		// colliders off before the GameObject, so this method changes collider enables only while
		// the object is active.
		if( active )
		{
			gameObject.SetActive( true );

			SetSpawnableActive_Collision( true );
		}
		else
		{
			SetSpawnableActive_Collision( false );
			gameObject.SetActive(false);
		}
	}

	public void BroadcastRecycledIntoPool()
	{
		// Children are recycled before this object, so a whole subtree finishes its
		// RecycledIntoPool work before the parent notifies its own listeners.
		for( int i = 0; i < childSpawnables.Length; i++ )
		{
			if( childSpawnables[i] )
			{
				childSpawnables[i].BroadcastRecycledIntoPool();
			}
		}

		RecycledIntoPool();
	}

	public virtual void RecycledIntoPool()
	{ 
		StopAllCoroutines();
		moveInstanceParms = null;

		// go through and notify objects that we're gone
		if( notifyOnRecycleList != null )
		{ 
			for( int i = 0; i < notifyOnRecycleList.Count; i++ )
			{
				if( notifyOnRecycleList[i] != null )
				{ 
					notifyOnRecycleList[i].NotifyParentWasRecycled();
				}
			}

			// After clearing, listeners registered during this use of the object are not notified
			// again once it is reused.
			notifyOnRecycleList.Clear();
		}
	}

	public void NotifyParentWasRecycled()
	{
		if( recycleSelfWhenParentRecycled )
		{
			// this calls RecycledIntoPool(), so all children will be notified, and the parent will also notify its parent
			if( !recycled && classIdx != -1 )
			{
				// The recycled flag and classIdx keep an object from being recycled twice, or
				// recycled with no class bucket.
				GameState.Instance().spawnManager.RecycleBuildingIntoBucket( this, classIdx, true, false );
			}
		}
	}

	public void AddNotifyOnRecycle( SpawnObjectScriptBase obj )
	{
		if( notifyOnRecycleList == null )
		{
			// Duplicates are not filtered, so registering the same object twice notifies it twice.
			notifyOnRecycleList = new List<SpawnObjectScriptBase>(5);
		}
		notifyOnRecycleList.Add( obj ); 
	}
/// CALLS
}
