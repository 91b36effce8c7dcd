/*
 * Runs another game event, found by path, again and again from the same source until a chosen end
 * condition is met. The target event is looked up once and cached in this instance. Each pass
 * waits for that event's coroutine to finish, or for one frame when its requirements are not met,
 * and the end condition is checked only after a pass, so a found event gets at least one pass.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GE_RepeatEvent : GameEventBase
{
	public enum EndCondition
	{
		RepeatCount,
		FixedTime,
		DistanceBehindPlayer
	}

	[XmlAttribute("event")]
	public string eventPath = "";
	[XmlAttribute("endCondition")]
	public EndCondition endCondition = EndCondition.RepeatCount;
	[XmlAttribute("endConditionParm")]
	public float endConditionParm = 0.0f;

	private GameEventBase cachedEvent;

	public override void OnGUI()
	{
		base.OnGUI();
		GameEventEditor.DrawHeaderTitle("Repeat Event Parameters");
		GameEventEditor.DoGUIString("Event path: ", ref eventPath, 150.0f);
		int endCond = (int) endCondition;
		GameEventEditor.DoGUIEnum("End Condition:", ref endCond, typeof(EndCondition));
		endCondition = (EndCondition) endCond;
		GameEventEditor.DoGUIFloat("End Condition Parameter:", ref endConditionParm, this);
	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID)
	{
		int repeatedCount = 0;
		float startTime = Time.time;

		GameEventStateManager gesm = GameEventStateManager.Instance();
		Player P = GameState.Instance().mPlayer;

		if (cachedEvent == null && eventPath != "")
		{
			if(eventPath != "")
			{
				cachedEvent = gesm.FindEventFromPath(eventPath);
			}
			else
			{
				Debug.LogError("GE_RepeatEvent had no supplied eventPath: " + eventID);
			}
		}
		
		Transform playerT = P ? P.transform : null;

		if (cachedEvent != null)
		{
			float dist = 0.0f;
			do
			{
				if (cachedEvent.MeetsRequirements())
				{
					yield return source.StartCoroutine(cachedEvent.Execute(source, contextID));
				}
				else
				{
					yield return null;
				}
				if(source == null || source.gameObject == null)
				{
					break;
				}

				// Positive when the player is ahead of the source on X; e.g. player x 500 and
				// source x 320 give 180, which ends a DistanceBehindPlayer run whose parameter is
				// 150. With no player it stays 0.
				dist = playerT ? (playerT.position.x - source.myTransform.position.x) : 0.0f;

				// Passes skipped for unmet requirements are counted too. RepeatCount stops only
				// once the count exceeds the parameter, so a value of 3 gives four passes and 0
				// gives one.
				repeatedCount++;
				
				//check break conditions
				if (endCondition == EndCondition.RepeatCount && repeatedCount > endConditionParm)
				{
					break;
				}
				else if (endCondition == EndCondition.FixedTime && (Time.time - startTime > endConditionParm))
				{
					break;
				}
				else if (endCondition == EndCondition.DistanceBehindPlayer && dist > endConditionParm)
				{
					break;
				}

			} while (true);
		}

		yield return null;
	}
}
