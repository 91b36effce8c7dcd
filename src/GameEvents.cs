/*
 * Defines the individual game events a group runs: each stores its settings in serializable
 * fields, does its work in an Execute coroutine given the source spawn script and a context id,
 * and draws its settings in OnGUI through GameEventEditor. Execute usually reads the source's
 * GameObject and the current player from GameState, then shows sky text, shakes the camera scaled
 * by distance, hands a light override to the sun pivot, waits on time or player position, recycles
 * or destroys a linked object, drops one under gravity, runs another event by path, runs a random
 * child or ends the game. LightOverride is plain data used by the color override event.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using ThinksquirrelSoftware.Utilities;

[System.Serializable]
public class GE_3DText : GameEventBase {

	[XmlAttribute("text")]
	public string text = "";

	[XmlAttribute("subtext")]
	public string subtext = "";

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {

		GameObject sourceObject = source.gameObject;
		if(!sourceObject) {
			Debug.Log("Couldn't spawn 3D Text in game event because there was no source object.");
			yield break;
		}

		Player p = GameState.Instance().mPlayer;
		Vector3 position = sourceObject.transform.position;
		if(p) {

			// Both messages start at the source position and are parented to the source, so they
			// follow it as it moves; nothing is shown without a player.
			GameObject newGo = p.AddSkyMessage(text, -1.0f, 0.0f, 1.0f, position, null);
			if(newGo) {
				newGo.transform.parent = sourceObject.transform;
			}

			GameObject newGoSub = p.AddSkyMessage(subtext, -1.0f, 0.0f, 1.0f, position, null);
			if(newGoSub) {
				newGoSub.transform.parent = sourceObject.transform;
			}

		}

		yield break;

	}

	public override void OnGUI() {

		base.OnGUI ();

		GameEventEditor.DrawHeaderTitle("Text Parameters");

		GameEventEditor.DoGUIString("Text:", ref text);
		GameEventEditor.DoGUIString("Subtext:", ref subtext);

	}

}

[System.Serializable]
public class GE_CameraShake : GameEventBase {
	
	[XmlAttribute("numShakes")]
	public int numShakes = 1;

	public Vector3Serialized positionExtents = new Vector3Serialized();

	public Vector3Serialized rotationExtents = new Vector3Serialized();

	[XmlAttribute("initialDistance")]
	public float initialDistance = 0.0f;

	[XmlAttribute("speed")]
	public float speed = 1.0f;

	[XmlAttribute("decay")]
	public float decay = 0.5f;

	[XmlAttribute("shake_range_min")]
	public float rangeMin = 50.0f;

	[XmlAttribute("shake_range_max")]
	public float rangeMax = 150.0f;

	public override void OnGUI() {

		base.OnGUI();

		GameEventEditor.DrawHeaderTitle("EVENT PARAMETERS");

		GameEventEditor.DoGUIFloat("full power radius:", ref rangeMin, this);
		GameEventEditor.DoGUIFloat("maximum range:", ref rangeMax, this);

		GameEventEditor.DoGUIInt("Number of shakes", ref numShakes, this, -1000000, 1000000);
		GameEventEditor.DoGUIVector("Shake Movement Extents", ref positionExtents);
		GameEventEditor.DoGUIFloat("Initial Shake Distance (applies to Movement):", ref initialDistance, this);
		GameEventEditor.DoGUIVector("Shake Rotation Extents", ref rotationExtents);

		GameEventEditor.DoGUIFloat("Speed Multiplier", ref speed, this);
		GameEventEditor.DoGUIFloat("Decay (0-1, larger values decay faster):", ref decay, this);

	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {

		// The shake is applied one frame after the event starts.
		yield return null;

		GameObject sourceObject = source.gameObject;
		Player player = GameState.Instance().mPlayer;

		float distance = 0.0f;
		// Without a player the distance stays 0, which counts as full power whenever rangeMin is
		// not negative.
		if(player) {
			distance = (sourceObject.transform.position - player.transform.position).magnitude;
		}

		float pow = 1.0f;
		// Mathf.Lerp clamps its factor, so power is 1 up to rangeMin and 0 from rangeMax; with 50
		// and 150 a distance of 100 gives 0.5, halving extents and initial distance. When rangeMin
		// is not below rangeMax, the shake always gets full power.
		if(rangeMin < rangeMax) {
			pow = Mathf.Lerp(1.0f, 0.0f, (distance - rangeMin) / (rangeMax - rangeMin));
		}

		// A power of 0 means the player is at or beyond rangeMax, so no shake is started.
		if(pow > 0.0f) {
			CameraShake.Shake(numShakes, pow * positionExtents.ToVector(), pow * rotationExtents.ToVector(), pow * initialDistance, speed, decay);
		}

		yield return null;

	}
}

/// <summary>
/// Settings for one light override; each colour and the intensity carry a flag beside them, and the
/// editor shows the value only while its flag is set. The blend, duration, weight, priority and tag
/// values are passed with the rest to SunPivot.AddColorOverride.
/// </summary>
[System.Serializable]
public class LightOverride {

	[XmlAttribute("override_suncolor")]
	public bool mOverrideSunColor = false;

	public ColorSerialized mSunColor = new ColorSerialized(0, 0, 0);

	[XmlAttribute("override_skycolor")]
	public bool mOverrideSkyColor = false;

	public ColorSerialized mSkyColor = new ColorSerialized(0, 0, 0);

	[XmlAttribute("override_ambientcolor")]
	public bool mOverrideAmbientColor = false;

	public ColorSerialized mAmbientColor = new ColorSerialized(0, 0, 0);

	[XmlAttribute("override_screencolor")]
	public bool mOverrideScreenColor = false;

	public ColorSerialized mScreenColor = new ColorSerialized(0, 0, 0, 0);

	[XmlAttribute("override_intensity")]
	public bool mOverrideSunIntensity = false;

	[XmlAttribute("intensity")]
	public float mSunIntensity = 0.25f;

	[XmlAttribute("duration")]
	public float mDuration = 0.0f;

	[XmlAttribute("blendweight")]
	public float mBlendWeight = 1.0f;

	[XmlAttribute("blendintime")]
	public float mBlendInTime = 0.5f;

	[XmlAttribute("blendouttime")]
	public float mBlendOutTime = 0.5f;

	[XmlAttribute("priority")]
	public int mPriority = 1;

	[XmlAttribute("tag")]
	public string mTag = "";
}

public class GE_ColorOverride : GameEventBase {

	public LightOverride colorOverride = new LightOverride();

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {

		// Nothing happens when the game state has no sun pivot; the event finishes in the same
		// frame either way.
		SunPivot pivot = GameState.Instance().sunPivot;
		if(pivot) {
			pivot.AddColorOverride(colorOverride);
		}

		yield break;
	}

	public override void OnGUI() {

		GameEventEditor.DoGUIBool("Override Sky Color:", ref colorOverride.mOverrideSkyColor);
		if(colorOverride.mOverrideSkyColor) {
			GameEventEditor.DoGUIColor("Sky Color:", ref colorOverride.mSkyColor);
		}

		GameEventEditor.DoGUIBool("Override Sunlight Color:", ref colorOverride.mOverrideSunColor);
		if(colorOverride.mOverrideSunColor) {
			GameEventEditor.DoGUIColor("Sunlight Color:", ref colorOverride.mSunColor);
		}

		GameEventEditor.DoGUIBool("Override Sunlight Intensity:", ref colorOverride.mOverrideSunIntensity);
		if(colorOverride.mOverrideSunIntensity) {
			GameEventEditor.DoGUIFloat("Sunlight Intensity:", ref colorOverride.mSunIntensity, colorOverride);
		}

		GameEventEditor.DoGUIBool("Override Ambient Color:", ref colorOverride.mOverrideAmbientColor);
		if(colorOverride.mOverrideAmbientColor) {
			GameEventEditor.DoGUIColor("Ambient Color:", ref colorOverride.mAmbientColor);
		}

		GameEventEditor.DoGUIBool("Override Screen Color:", ref colorOverride.mOverrideScreenColor);
		if(colorOverride.mOverrideScreenColor) {
			GameEventEditor.DoGUIColor("Screen Color:", ref colorOverride.mScreenColor);
		}

		GameEventEditor.DoGUIFloat("Blend in time:", ref colorOverride.mBlendInTime, colorOverride);
		GameEventEditor.DoGUIFloat("Duration", ref colorOverride.mDuration, colorOverride);
		GameEventEditor.DoGUIFloat("Blend out time:", ref colorOverride.mBlendOutTime, colorOverride);

		GameEventEditor.DoGUIString("Override Tag: (Only one override w/ same tag & type allowed)", ref colorOverride.mTag);
		GameEventEditor.DoGUIInt("Priority", ref colorOverride.mPriority, colorOverride, -1000000, 1000000);

		GameEventEditor.DoGUIFloat("Blend Weight:", ref colorOverride.mBlendWeight, colorOverride);

	}

}

[System.Serializable]
public class GE_Delay : GameEventBase {
	
	[XmlAttribute("delayTime")]
	public float delayTime = 0.0f;

	[XmlAttribute("delayType")]
	public DelayType delayType = DelayType.Seconds;
	public enum DelayType { Seconds = 0, PlayerDistance_X_LessThan = 1, PlayerTimeToPass_LessThan = 2 };

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {

		// delayTime is read once when the event starts. It means seconds, an x distance or a time
		// in seconds, depending on delayType.
		float delay = delayTime;
		Player p = GameState.Instance().mPlayer;
		Transform t = source.myTransform;

		switch(delayType) {
			case DelayType.Seconds:
				yield return new WaitForSeconds(delay);
				break;
			case DelayType.PlayerDistance_X_LessThan:
				// Waits frame by frame until the source is less than delay ahead of the predicted
				// player x: with delay 10 and the source at 100, a player at 85 leaves 15 and
				// keeps waiting, one at 91 leaves 9 and ends it.
				while(t.position.x - PredictPlayerPostion(p) >= delay)
					yield return null;
				break;
			case DelayType.PlayerTimeToPass_LessThan:
				// Without a player this loop is skipped and the delay ends at once. The time to
				// pass uses the player's current maximum speed, not a measured one, and speeds of
				// 0.01 or less keep waiting.
				while(p) {
					float playerPos = PredictPlayerPostion(p);
					float differenceX = t.position.x - playerPos;
					float playerXVel = p.CurrentMaxSpeed();
					if(playerXVel > 0.01f && (differenceX / playerXVel < delay))
						break;
					yield return null;
				}
				break;
		}

	}

	public override void OnGUI() {

		base.OnGUI();

		GameEventEditor.DrawHeaderTitle("Delay Parameters");

		int curDelayType = (int)delayType;
		GameEventEditor.DoGUIEnum("Delay Type:", ref curDelayType, typeof(DelayType), false);
		delayType = (DelayType)curDelayType;

		// Only the label changes with the type; all three types edit the same delayTime field.
		string floatLabel = "";
		switch(delayType) {
			
			case DelayType.Seconds:
				floatLabel = "Delay Time(Seconds):";
				break;
			
			case DelayType.PlayerDistance_X_LessThan:
				floatLabel = "Player Distance Less Than:";
				break;
			
			case DelayType.PlayerTimeToPass_LessThan:
				floatLabel = "Player Time To Impact:";
				break;
			
		}

		GameEventEditor.DoGUIFloat(floatLabel, ref delayTime, this);

	}
}

[System.Serializable]
public class GE_Destroy : GameEventBase {

	public GameObjectLink objectToDelete = new GameObjectLink();

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {

		GameObject sourceObject = source.gameObject;

		// find relative to source object
		GameObject destroyObj = GameEventBase.FindObjectFromLink(objectToDelete, sourceObject, contextID);
		if(destroyObj) {

			SpawnObjectScriptBase scriptComp = destroyObj.GetComponent<SpawnObjectScriptBase>();

			// Spawned objects go back to the spawn manager's bucket for their class instead of
			// being destroyed; one with no class index, already recycled, or with no spawn manager
			// is left in place.
			if(scriptComp) {
				WorldSpawnManager spawnManager = GameState.Instance().spawnManager;
				if(spawnManager && scriptComp.classIdx >= 0 && !scriptComp.recycled) {
					spawnManager.RecycleBuildingIntoBucket(scriptComp, scriptComp.classIdx, true, false);
				}
			} else {
				GameObject.DestroyImmediate(destroyObj);
			}

		} else {
			Debug.Log("GE_Destroy passed null object");
		}

		yield return null;

	}

	public override void OnGUI() {

		base.OnGUI();

		GameEventEditor.DrawHeaderTitle("Destroy Parameters");

		GameEventEditor.DoGUIGameObjectLink("Object To Delete:", ref objectToDelete);

	}

}

[System.Serializable]
public class GE_DropObject : GameEventBase {

	public GameObjectLink objectToDrop = new GameObjectLink();

	[XmlAttribute("gravityScale")]
	public float gravityScale = 1.0f;

	[XmlAttribute("addParentVelocityFactor")]
	public float addParentVelocityFactor = 1.0f;

	public override void OnGUI() {

		base.OnGUI();

		GameEventEditor.DrawHeaderTitle("Drop Parameters");

		GameEventEditor.DoGUIGameObjectLink("Object To Drop:", ref objectToDrop);

		GameEventEditor.DoGUIFloat("Inheret Parent Velocity Factor", ref addParentVelocityFactor, this);
		GameEventEditor.DoGUIFloat("Gravity Scale", ref gravityScale, this);

	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {

		GameObject sourceObject = source.gameObject;

		GameObject objToDrop = GameEventBase.FindObjectFromLink(objectToDrop, sourceObject, contextID);
		if(objToDrop) {

			// The source object's velocity is averaged over three frames, each divided by its own
			// elapsed time; a frame with no elapsed time counts as zero. If the source moves 0.5
			// per frame at 0.05 seconds, the average is 10, and a factor of 0.5 starts the drop at
			// 5.
			Vector3[] frameVel = new Vector3[3];
			int frames = 3;
			for(int i=0; i<frames; ++i) {
				
				float beforeTime = Time.timeSinceLevelLoad;
				Vector3 posBefore = sourceObject.transform.position;
				yield return null;
				Vector3 movedDist = sourceObject.transform.position - posBefore;
				float timePassed = Time.timeSinceLevelLoad - beforeTime;
				frameVel[i] = (timePassed > 0.0f ? movedDist / timePassed : Vector3.zero);

			}

			Vector3 velocity = Vector3.zero;
			for(int i=0; i<frames; ++i)
				velocity += frameVel[i];
			velocity /= (float)frames;
			velocity *= addParentVelocityFactor;

			// Detaching lets the object fall in world space without following its old parent.
			objToDrop.transform.parent = null;
			while(true) {

				// Frames with no elapsed time, such as while the time scale is 0, are skipped so
				// the object neither moves nor gains speed.
				if(Time.deltaTime == 0.0f) {
					yield return null;
					continue;
				}

				Vector3 gravity = Physics.gravity * gravityScale;
				// Velocity is updated before position, and the loop keeps the coroutine running
				// until the object reaches y of 0 or below, so a group waiting on this event waits
				// for the landing.
				velocity += gravity * Time.deltaTime;

				objToDrop.transform.position += velocity * Time.deltaTime;

				if(objToDrop.transform.position.y <= 0.0f) {
					break;
				}

				yield return null;
			}

		} else {
			
			Debug.LogError("GE_DropObject couldn't find object!");
		
		}

		yield return null;

	}
}

[System.Serializable]
public class GE_ExecuteEvent : GameEventBase {

	[XmlAttribute("eventPath")]
	public string eventPath = "";

	[System.ComponentModel.DefaultValue(false)]
	[XmlAttribute("shareParentContext")]
	public bool shareParentContext = false;

	public override void OnGUI() {

		base.OnGUI();

		GameEventEditor.DrawHeaderTitle("Execute Event Parameters");

		GameEventEditor.DoGUIString("Event Path: ", ref eventPath);

		GameEventEditor.DoGUIBool("Share Context(advanced): ", ref shareParentContext);

	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {

		if(eventPath != "") {

			if(!shareParentContext) {
				// -1 runs the target event without this event's context unless sharing was chosen.
				contextID = -1;
			}

			GameEventStateManager.Instance().ExecuteEvent(eventPath, source, contextID, true);

		} else {

			Debug.LogError("GE_ExecuteEvent had no supplied eventPath: " + eventID);

		}

		yield return null;

	}

}

[System.Serializable]
public class GE_ExecuteRandomEvent : GameEventGroup {

	/// <summary>
	/// Uses the inherited child list and repeat settings, but each pass runs just one child picked
	/// by GameRandom.Range instead of the whole list; a null or failing child costs one frame.
	/// </summary>
	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {

		bool bShouldRepeatMore = true;
		int repeatCount = 0;
		float startTime = Time.time;
		while(bShouldRepeatMore) {

			int idx = GameRandom.Range(0, events.Count);
			GameEventBase e = events[idx];
			if(e != null && e.MeetsRequirements()) {
				yield return source.StartCoroutine(e.Execute(source, contextID));
			} else
				yield return null;

			// The count and start time feed the same repeat rules as the group, so when repeating
			// by Count with repeatVal 3, three random picks run.
			bShouldRepeatMore = CheckShouldRepeat(source.gameObject, contextID, repeatCount, startTime);

			++repeatCount;
		}

		yield return null;

	}

}

[System.Serializable]
public class GE_GameOver : GameEventBase {

	[XmlAttribute("message")]
	public string message = "";
	
	public override void OnGUI() {
		
		base.OnGUI();
		
		GameEventEditor.DrawHeaderTitle("Game Over Event Parameters");
		
		GameEventEditor.DoGUIString("Game Over Message: ", ref message);
	}

	public override IEnumerator Execute(SpawnObjectScriptBase source, int contextID) {
		GameState gs = GameState.Instance();
		// The game is ended with the message only when a game state and player exist; otherwise
		// the event just yields a frame.
		if(gs && gs.mPlayer) {
			gs.mPlayer.ForceGameOver(message);
		}
		yield return null;
	}
	
}
