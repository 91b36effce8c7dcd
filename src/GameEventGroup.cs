/*
 * Runs a list of child game events one after another as a coroutine, optionally repeating the
 * whole list under one of several conditions, and provides the editor view for picking,
 * reordering, deleting and adding those children. Execute drives each pass and asks
 * CheckShouldRepeat after each pass whether another follows, using repeat fields stored as XML
 * attributes. The selection index and scroll position are editor-only state kept out of
 * serialization and shared by OnGUI, GetSelectedChild and SetSelectedChild.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class GameEventGroup : GameEventBase {

	public List<GameEventBase> events = new List<GameEventBase>();

	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	private int selectedChildIndex = -1;

	[NonSerialized]
	[System.Xml.Serialization.XmlIgnore]
	private Vector2 eventGroupsSliderPos = Vector2.zero;

	[System.ComponentModel.DefaultValue(RepeatConditions.UntilDestroy)]
	[System.Xml.Serialization.XmlAttribute("repeat_condition")]
	public RepeatConditions repeatCondition = RepeatConditions.UntilDestroy;

	[System.ComponentModel.DefaultValue(false)]
	[System.Xml.Serialization.XmlAttribute("repeat")]
	public bool bRepeat = false;

	[System.ComponentModel.DefaultValue(0f)]
	[System.Xml.Serialization.XmlAttribute("repeat_value")]
	public float repeatVal = 0.0f;

	public GameEventGroup() : base() {
	}

	public GameEventGroup(string ID) {
		eventID = ID;
	}

	public override List<GameEventBase> GetChildrenEvents() {
		return events;
	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {

		GameObject sourceObject = source.gameObject;		// in case scriptable is destroyed..

		bool bShouldRepeatMore = true;
		int repeatCount = 0;
		float startTime = Time.time;
		while(bShouldRepeatMore) {

			for(int i=0; i<events.Count; ++i) {

				GameEventBase e = events[i];

				// Checked before each child, so a destroyed source stops the group between
				// children rather than after a whole pass.
				if(sourceObject == null) {
					yield break;
				}

				if(source == null) {
					Debug.LogError("source scriptable in GameEventGroup was null, exiting...");
					yield break;
				}

				// A child that is missing or whose requirements fail still costs one frame, so every
				// pass through the list takes at least as many frames as it has children.
				if(e != null) {
					if(e.MeetsRequirements()) {
						// Waiting on the child's coroutine makes the children run strictly in
						// sequence: the next one starts only when this one finishes.
						yield return source.StartCoroutine(e.Execute(source, contextID));
					} else
						yield return null;
				} else
					yield return null;
			}

			// An empty list also waits a frame, so a repeating group never loops within one frame.
			if(events.Count == 0)
				yield return null;

			// repeatCount is the number of passes finished before this one, so it is 0 after the
			// first pass.
			bShouldRepeatMore = CheckShouldRepeat(sourceObject, contextID, repeatCount, startTime);

			if(GameState.Instance().mPlayer == null) {
				Debug.LogError("GameEventGroup was still executing outside of game mode!");
			}

			++repeatCount;
		}

	}

	protected bool CheckShouldRepeat(GameObject sourceObj, int contextID, int repeatCountCurrent, float startTime) {
		
		Player player = GameState.Instance().mPlayer;
		// With bRepeat off this returns false, so the group runs at most one pass whatever
		// repeatCondition holds.
		if(bRepeat) {
			switch(repeatCondition) {
				case RepeatConditions.Count:
					// With repeatVal 3: after the passes ending with counts 0 and 1 the tests 0<2
					// and 1<2 are true, after the third 2<2 is false, so three passes run in all.
					return repeatCountCurrent < repeatVal - 1.0f;
				case RepeatConditions.FixedTime:
					// Time is measured from the start of Execute and checked only between passes,
					// so a pass that starts before repeatVal seconds is still finished in full.
					return (Time.time - startTime) < repeatVal;
				case RepeatConditions.PlayerDistance_X_LessThan:
					// Repeats while the source is still more than repeatVal ahead of the predicted
					// player x.
					return sourceObj.transform.position.x - PredictPlayerPostion(player) > repeatVal;
				case RepeatConditions.PlayerTimeToPass_LessThan:
					float playerPos = PredictPlayerPostion(player);
					float differenceX = sourceObj.transform.position.x - playerPos;
					float playerXVel = player.MeasuredVelocity().x;
					// A player moving under 0.01 on x always repeats; otherwise with a gap of 20
					// and a speed of 10 the time to pass is 2, which repeats while repeatVal is
					// below 2.
					return (playerXVel < 0.01f || ((differenceX / playerXVel) > repeatVal));
				case RepeatConditions.UntilDestroy:
					// The loop then ends only through the destroyed-source checks in Execute.
					return true;
			}
		}

		return false;

	}

	public override int NumChildren() {

		return events.Count;

	}

	public override GameEventBase FindDirectChild (string childID) {

		foreach(GameEventBase t in events) {
			if(t.eventID == childID) {
				return t;
			}
		}

		return null;
	}

	public GameEventBase CreateEvent(Type type) {

		GameEventBase newEvent = (GameEventBase)Activator.CreateInstance(type);
		events.Add(newEvent);
		return newEvent;

	}

	public override string GetInlineTitle() {

		// Shows the id with the child count, such as Spawns(3), falling back to the type name when
		// the id is empty.
		if(eventID.Length > 0) {
			return eventID + "(" + events.Count + ")";
		} else {
			return this.GetType().ToString() + "(" + events.Count + ")";
		}

	}

	public override string GetHeaderTitle() {

		if(eventID.Length > 0) {
			return eventID + "(" + events.Count + ")\n" + this.GetType().ToString();
		} else {
			return this.GetType().ToString() + "(" + events.Count + ")";
		}

	}

	public override Color GetHeaderColorTint() {
		return new Color(0.95f, 1.0f, 0.95f);
	}

	public override void OnGUI() {

		base.OnGUI ();

		if(GameState.Instance().editor.worldDef.gameEvents.rootGroup == this) {
			
			GUILayout.Label("Root Game Events:");

		} else {

			GUILayout.Label("Children:");

		}

		eventGroupsSliderPos = GUILayout.BeginScrollView(eventGroupsSliderPos);
		{
			GUILayout.BeginVertical();
			{
				bool ePrevState = GUI.enabled;
				int numEvents = events.Count;
				int eventIndex = 0;
				foreach(GameEventBase t in events) {
					// The selected row's title button is drawn disabled and GUI.enabled is
					// restored right after it, so the edit buttons beside it stay clickable.
					if(selectedChildIndex == eventIndex)
						GUI.enabled = false;
	
					GUILayout.BeginHorizontal();
					{
						string inlineTitle = t.GetInlineTitle();
						GUI.color = t.GetHeaderColorTint();
						if(GUILayout.Button(inlineTitle, "ListButton", GUILayout.ExpandWidth(true)))
							selectedChildIndex = eventIndex;
						GUI.color = Color.white;
						GUI.enabled = ePrevState;
						if(selectedChildIndex == eventIndex) {
							if(GUILayout.Button("[X]", "ListButtonMod", GUILayout.Width(30))) {
								// Each edit changes the list being iterated, so the row's
								// horizontal group is closed here and the loop is left at once;
								// the remaining rows reappear on the next GUI pass.
								events.RemoveAt(eventIndex);
								selectedChildIndex = Mathf.Clamp(selectedChildIndex, 0, events.Count-1);
								GUILayout.EndHorizontal();
								break;
							} else if(eventIndex > 0 && GUILayout.Button("^", "ListButtonMod", GUILayout.Width(30))) {
								events.Remove(t);
								// The selection moves with the row so the same child stays
								// selected.
								events.Insert(eventIndex-1, t);
								selectedChildIndex -= 1;
								GUILayout.EndHorizontal();
								break;
							} else if(eventIndex < numEvents-1 && GUILayout.Button("v", "ListButtonMod", GUILayout.Width(30))) {
								events.Remove(t);
								events.Insert(eventIndex+1, t);
								selectedChildIndex += 1;
								GUILayout.EndHorizontal();
								break;
							}
						}
					}
					GUILayout.EndHorizontal();
					eventIndex += 1;
				}
			}
			GUILayout.EndVertical();
		}
		GUILayout.BeginVertical();
		{
			if(GUILayout.Button("Add")) {
				GameEventEditor.ShowEventTypePicker(this);
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndScrollView();

		GameEventEditor.DoGUIBool("Repeat:", ref bRepeat);
		if(bRepeat) {
			
			int curIdx = (int)repeatCondition;
			GameEventEditor.DoGUIEnum("Repeat Type:", ref curIdx, typeof(RepeatConditions), true);
			repeatCondition = (RepeatConditions)curIdx;
			// UntilDestroy ignores repeatVal, so its value field is hidden.
			if(repeatCondition != RepeatConditions.UntilDestroy) {
				GameEventEditor.DoGUIFloat("Value:", ref repeatVal, this);
			}
		}

		GUILayout.FlexibleSpace();

	}
	public override void AddChild(Type type) {

		GameEventBase newEvent = (GameEventBase)Activator.CreateInstance(type);
		events.Add(newEvent);
		return;

	}

	public override GameEventBase GetSelectedChild() {
		if(selectedChildIndex >= 0 && selectedChildIndex < events.Count) {
			return events[selectedChildIndex];
		}
		return null;
	}

	/// <summary>
	/// The argument is not read; the call only clears the selection and reports whether one
	/// existed.
	/// </summary>
	public override bool SetSelectedChild(int child) {
		if(selectedChildIndex >= 0) {
			selectedChildIndex = -1;
			return true;
		} else
			return false;
	}

	public override string ToString() {
		System.Text.StringBuilder ret = new System.Text.StringBuilder();
		ret.Append("GameEventGroup: " + eventID + "\n    Events: ");
		for(int i=0; i<events.Count; ++i)
			ret.Append("," + events[i].ToString());
		ret.Append("\n");
		return ret.ToString();
	}
}
