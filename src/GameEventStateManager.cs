/*
 * Runtime singleton that finds game events by dotted path and starts them as coroutines on the
 * objects they belong to. Lookups search the current world's event tree first, then a shared event
 * world loaded by Init, and cache every path that resolves. Reset binds a world and links each
 * object definition to its event. ExecuteEventsForSpawnObject walks a spawned object and its
 * definition in step, adding up delays for children. Each run without an explicit context gets a
 * new context ID from a counter that Cleanup resets to zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Text;

public class GameEventStateManager : MonoBehaviour
{
	// singleton
	private static GameEventStateManager m_Singleton;
	private Dictionary<string, float> mPatternEventDebounce = new Dictionary<string, float>();

	public static GameEventStateManager Instance()
	{
		// A host object is only created in play mode, so in edit mode this returns null until one
		// exists.
		if (m_Singleton == null && Application.isPlaying)
		{
			GameObject go = new GameObject("GameEventStateManager");
			m_Singleton = go.AddComponent<GameEventStateManager>();
		}
		return m_Singleton;
	}

	private void OnDestroy()
	{
		// Clearing the reference lets the next Instance call create a fresh manager.
		m_Singleton = null;
	}

	// handling GameData
	private int mContextIDCounter = 0;
	private WorldDefinition sharedEventContainer = null;
	private WorldDefinition currentWorld = null;
	/// <summary>
	/// Maps a dotted path to its resolved event; it is cleared only when Reset receives a different
	/// world.
	/// </summary>
	private Dictionary<string, GameEventBase> eventLookupTable = new Dictionary<string, GameEventBase>(150);
	private StringBuilder helperStringBuilder = new StringBuilder(10);

	public static void Init()
	{
		GameEventStateManager eventManager = GameEventStateManager.Instance();

		// Init should run before Reset, otherwise Reset warns and lookups never reach the shared
		// events.
		WorldSaveData loadData = WorldSaveLoad.LoadFromFile("SharedEvents", false, GameState.BUILTIN_WORLD_DIR, true);
		if (loadData != null)
		{
			eventManager.sharedEventContainer = loadData.worldDef;
		}
	}

	public void Cleanup()
	{
		// This stops only coroutines started on this component, not events running on source
		// objects.
		StopAllCoroutines();
		mPatternEventDebounce.Clear();
		mContextIDCounter = 0;
	}

	public void Reset(WorldDefinition world, bool editMode = false)
	{
		if (sharedEventContainer == null)
		{
			Debug.LogWarning("Shared event container was null!");
		}

		Cleanup();

		// Passing the same world keeps the cache and skips re-linking.
		if (currentWorld != world)
		{
			currentWorld = world;
			eventLookupTable.Clear();

			for (int i = 0; i < world.ObjectDefinitions.Count; i++)
			{
				SpawnObjectInfo info = world.ObjectDefinitions[i];
				if (info == null)
				{
					Debug.LogError("Missing object def: " + i);
					continue;
				}
				if (info.GameEventName != "")
				{
					// This lookup relies on currentWorld having been set above.
					info.gameEvent = FindEventFromPath(info.GameEventName);
					if (info.gameEvent == null)
					{
						Debug.LogWarning("Couldn't find event: " + info.GameEventName);
					}
					if (!world.ObjectDefinitions.Contains(info))
					{
						Debug.LogError("Something's wrong here!");
					}
				}
			}
		}
	}

	public void ExecuteEventsForSpawnObject(SpawnObjectScriptBase root, SpawnObjectInfo objInfo, float delay = 0.0f)
	{
		// Children and their definitions are matched by index, so a count mismatch skips the whole
		// subtree, including this object's own event.
		if (root.childSpawnables.Length != objInfo.childrenSpawnInfos.Count)
		{
			Debug.Log("Mismatched childSpawnables.Length: " + root.childSpawnables.Length + " and objInfo.ChildrenSpawnInfos.Count: " + objInfo.childrenSpawnInfos.Count + " in ExecuteEventsForSpawnObject!");
			return;
		}

		for (int i = 0; i < root.childSpawnables.Length; i++)
		{
			SpawnObjectInfo info = objInfo.childrenSpawnInfos[i].childLink;
			SpawnObjectScriptBase child = root.childSpawnables[i];

			if (info != null && child != null && info.isDynamic)
			{
				// Only dynamic children recurse, and delays add up: a parent delay of 1 with a
				// child eventDelay of 0.5 runs the child's event at 1.5 seconds.
				ExecuteEventsForSpawnObject(child, info, objInfo.childrenSpawnInfos[i].eventDelay + delay);
			}
			else if (info == null)
			{
				Debug.LogWarning("Couldn't find ChildLink for " + objInfo.id);
			}
		}

		if (Debug.isDebugBuild && !root.gameObject.activeInHierarchy)
		{
			Debug.LogError("ExecuteEvent_Internal called on disabled object: " + objInfo.id + " Root object name: " + root.gameObject.name + " delay: " + delay + " activeSelf: " + root.gameObject.activeSelf);
		}

		if (objInfo.gameEvent != null)
		{
			if (Debug.isDebugBuild && root == GameState.Instance())
			{
				Debug.Log("GameState shouldn't be root for events!");
			}
			if (delay == 0.0f)
			{
				ExecuteEvent(objInfo.gameEvent, root);
			}
			else
			{
				// The wait runs on the source object, so it stops if that object is disabled or
				// destroyed.
				root.StartCoroutine(ExecuteEventDelayed(objInfo.gameEvent, root, delay));
			}
		}
	}

	private IEnumerator ExecuteEventDelayed(GameEventBase evt, SpawnObjectScriptBase sourceObj, float delay)
	{
		yield return new WaitForSeconds(delay);
		// Conditions are checked when the delay ends, not when it starts.
		ExecuteEvent(evt, sourceObj);
	}

	/// <summary>
	/// Executes an event associated with an object. Does nothing if it's not found.
	/// </summary>
	/// <returns>Returns whether or not it was successful</returns>
	public bool ExecuteEvent(string eventPath, SpawnObjectScriptBase sourceObject, int contextID = -1, bool warnIfMissing = true)
	{
		GameEventBase evt = FindEventFromPath(eventPath);
		if (evt != null)
		{
			ExecuteEvent(evt, sourceObject, contextID);
			return true;
		}
		else if (warnIfMissing)
		{
			Debug.Log("Warning: Couldn't find game event: " + eventPath);
		}
		return false;
	}

	public void ExecuteEvent(GameEventBase evt, SpawnObjectScriptBase sourceObject, int contextId = -1)
	{
		if (contextId == -1)
		{
			// -1 asks for a new ID; post-increment gives 0 to the first run after Cleanup.
			contextId = mContextIDCounter++;
		}

		if (evt.MeetsRequirements())
		{
			sourceObject.StartCoroutine(evt.Execute(sourceObject, contextId));
		}
	}

	public GameEventBase FindEventFromPath(string eventPath)
	{
		GameEventBase evt = null;

		if (eventLookupTable.TryGetValue(eventPath, out evt))
		{
			return evt;
		}

		// @slow!!!
		string[] pieces = eventPath.Split(new char[] { '.' });

		// search current world
		evt = currentWorld.gameEvents.rootGroup;
		for (int i = 0; evt != null && i < pieces.Length; i++)
		{
			// "a.b" is resolved as child "a" of the root, then child "b" of that; a null result
			// ends the walk early.
			evt = evt.FindDirectChild(pieces[i]);
		}

		// couldn't find it, so check shared world, when it loaded
		if (evt == null && sharedEventContainer != null)
		{
			evt = sharedEventContainer.gameEvents.rootGroup;

			for (int i = 0; evt != null && i < pieces.Length; i++)
			{
				evt = evt.FindDirectChild(pieces[i]);
			}
		}

		// cache
		if (evt != null)
		{
			// The key is known to be absent here; failed lookups are not cached, so each repeat of
			// one walks both trees again.
			eventLookupTable.Add(eventPath, evt);
		}

		return evt;
	}
}
