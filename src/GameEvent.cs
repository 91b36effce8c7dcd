/*
 * Defines the base type for game events: each has a string ID, an optional list of conditions that
 * gates whether it runs, and virtual hooks for child lookup, editor drawing and a coroutine
 * Execute that subclasses override. Conditions are combined as "all" or "any" and stop at the
 * first condition that decides the result. A collection type wraps a root group and a static table
 * of event types that is filled the first time it is asked for. Static helpers resolve object
 * links to scene objects and supply easing curves.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using System.Xml.Serialization;
using UnityEngine;
using System.ComponentModel;

[Serializable]
public class GameEventConditionList
{
	public CombineType combineType;
	public List<GameEventCondition> conditions = new List<GameEventCondition>();

	public bool EvaluateConditions()
	{
		// Starts with the result an empty list gives, which is true for All and false for Any; the
		// loop only changes it when a condition settles the answer, e.g. for Any with [false,
		// true] the second condition sets true and breaks.
		bool result = (combineType == CombineType.All);
		for (int i = 0; i < conditions.Count; i++)
		{
			bool isMet = conditions[i].Evaluate();

			if (isMet && (combineType == CombineType.Any))
			{
				result = true;
				break;
			}

			if (!isMet && (combineType == CombineType.All))
			{
				result = false;
				break;
			}
		}
		return result;
	}
}

[System.Serializable]
public class GameEventBase
{
	public GameEventConditionList conditions;

	/// <summary>
	/// XmlSerializer writes the ID as an attribute and leaves it out when it equals the empty
	/// default.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	[XmlAttribute("eventID")]
	public string eventID = "";

	public GameEventBase()
	{
	}

	public GameEventBase(string ID)
	{
		eventID = ID;
	}

	public virtual string GetInlineTitle()
	{
		// An empty ID falls back to the runtime type name.
		if (eventID.Length > 0)
		{
			return eventID;
		}
		return this.GetType().ToString();
	}

	/// <summary>
	/// Each link type maps to one source: the camera and player come from GameState, named objects
	/// from a scene search, and the event source is passed straight through.
	/// </summary>
	static public GameObject FindObjectFromLink(GameObjectLink link, GameObject sourceObj, int contextID)
	{
		GameObject result = null;

		switch (link.type)
		{
			case GameObjectType.MainCamera:
				result = GameState.Instance().primaryCamera;
				break;
			case GameObjectType.Player:
				if (GameState.Instance().mPlayer == null)
				{
					Debug.LogError("Player was null in GameEventBase.FindObjectFromLink! This shouldn't happen. sourceObj:" + sourceObj.name);
				}
				else
				{
					result = GameState.Instance().mPlayer.gameObject;
				}
				break;
			case GameObjectType.NamedObject:
				// The context ID is appended to the name, so a link named "Door" with context 3
				// searches for "Door3".
				result = GameObject.Find(link.optionalObjectName + contextID);
				break;
			case GameObjectType.EventSource:
				result = sourceObj;
				break;
		}

		// Unity's bool conversion also counts destroyed objects as missing; a missing camera is
		// returned as null without a log.
		if ((link.type != GameObjectType.MainCamera) && !result)
			Debug.LogError("Couldn't find object from link!");

		return result;
	}

	/// <summary>
	/// Leaf events have no children, so this and the other child hooks below return empty defaults.
	/// </summary>
	public virtual List<GameEventBase> GetChildrenEvents()
	{
		return null;
	}

	public virtual string GetHeaderTitle()
	{
		if (eventID.Length > 0)
		{
			return eventID + "\n" + this.GetType().ToString();
		}
		return this.GetType().ToString();
	}

	public virtual Color GetHeaderColorTint()
	{
		return Color.white;
	}

	public virtual GameEventBase FindDirectChild(string childID)
	{
		return null;
	}

	public virtual void AddChild(System.Type type)
	{
	}

	public virtual int NumChildren()
	{
		return 0;
	}

	public virtual GameEventBase GetSelectedChild()
	{
		return null;
	}

	public virtual bool SetSelectedChild(int child)
	{
		return false;
	}

	public virtual string GetLabel()
	{
		return eventID + " (" + this.GetType().ToString() + ")";
	}

	public virtual void OnGUI_Selected()
	{
	}

	public WorldEditor GetEditor()
	{
		return GameState.Instance().editor;
	}

	public virtual void OnGUI()
	{
		// The root group is drawn without a header, ID field or Add Condition button.
		bool isRootGroup = GameState.Instance().editor.worldDef.gameEvents.rootGroup == this;

		if (!isRootGroup)
		{
			GameEventEditor.DrawHeaderTitle(GetHeaderTitle());
			GUILayout.BeginHorizontal(new GUILayoutOption[] { });
			GUILayout.Label("ID:");
			eventID = GUILayout.TextField(eventID, new GUILayoutOption[] { GUILayout.ExpandWidth(true) });
			GUILayout.EndHorizontal();
		}

		// DrawConditions
		if (conditions != null)
		{
			for (int i = 0; i < conditions.conditions.Count; i++)
			{
				GUILayout.BeginHorizontal(new GUILayoutOption[] { });

				// Each edit is written back into the condition every GUI pass, so changes take
				// effect immediately.
				conditions.conditions[i].variableName = GUILayout.TextField(conditions.conditions[i].variableName, new GUILayoutOption[] { GUILayout.ExpandWidth(true), GUILayout.MinWidth(75) });
				int compareType = (int)conditions.conditions[i].compareType;
				GameEventEditor.DoGUIEnum("", ref compareType, typeof(CompareType), true);
				conditions.conditions[i].compareType = (CompareType)compareType;
				GameEventEditor.DoGUIFloat("Value", ref conditions.conditions[i].numberValue, conditions.conditions[i]);

				if (GUILayout.Button("DEL", new GUILayoutOption[] { }))
				{
					// After a removal the row is closed and the loop stops, which keeps Begin/End
					// pairs matched and avoids drawing with shifted indices.
					conditions.conditions.RemoveAt(i);
					GUILayout.EndHorizontal();
					break;
				}

				GUILayout.EndHorizontal();
			}
		}

		if (!isRootGroup)
		{
			if (GUILayout.Button("Add Condition", new GUILayoutOption[] { }))
			{
				// The list is created on first use, so a null list and an empty list both mean "no
				// conditions".
				if (conditions == null)
				{
					conditions = new GameEventConditionList();
				}
				conditions.conditions.Add(new GameEventCondition());
			}
		}
	}

	private IEnumerator empty()
	{
		yield return null;
	}

	public virtual IEnumerator Execute(SpawnObjectScriptBase sourceObject, int contextID)
	{
		// The base event ends at once and does nothing.
		yield break;
	}

	public float PredictPlayerPostion(Player p)
	{
		if (p == null) return 0;

		// Extrapolates x by one frame: x 10, velocity 30, deltaTime 0.02 gives 10.6; a null player
		// gives 0.
		return p.transform.position.x + p.MeasuredVelocity().x * Time.deltaTime;
	}

	public static float EaseInSine(float t)
	{
		// Maps 0 to 0 and 1 to 1; at 0.5 it gives 1 - cos(pi/4), about 0.293.
		return -1 * Mathf.Cos(t * (Mathf.PI / 2)) + 1;
	}

	public static float EaseInQuadratic(float t)
	{
		// At 0.5 this gives 0.25.
		return t * t;
	}

	public bool MeetsRequirements()
	{
		bool result = false;
		// An event with no conditions always passes.
		if (conditions == null || conditions.conditions.Count == 0)
		{
			result = true;
		}
		else
		{
			result = conditions.EvaluateConditions();
		}
		return result;
	}

	public override string ToString()
	{
		return this.GetType().ToString() + " id: " + eventID;
	}

}

[Serializable]
[ExecuteInEditMode]
public class GameEventsCollection
{
	public GameEventGroup rootGroup = new GameEventGroup("Game Events:");
	[System.NonSerialized]
	public static System.Type[] allEventTypes;

	public static void InitializeEventTypes()
	{
		// The table is built once and reused on later calls.
		if(allEventTypes == null)
		{
			allEventTypes = new System.Type[]
			{
				typeof(GameEventGroup),
				typeof(GE_ExecuteRandomEvent),
				typeof(GE_CameraShake),
				typeof(GE_Destroy),
				typeof(GE_Delay),
				typeof(GE_DropObject),
				typeof(GE_ExecuteEvent),
				typeof(GE_PlayAudio),
				typeof(GE_Shockwave),
				typeof(GE_MoveObject),
				typeof(GE_RotateObject),
				typeof(GE_MaintainOffset),
				typeof(GE_RepeatEvent),
				typeof(GE_Spawn),
				typeof(GE_ColorOverride),
				typeof(GE_3DText),
				typeof(GE_GameOver),
				typeof(SpawnableTextInfo)
			};
		}
	}

	public static GameEventsCollection CreateContainerInstance()
	{
		return new GameEventsCollection();
	}

	public override string ToString()
	{
		return rootGroup.ToString();
	}
}
