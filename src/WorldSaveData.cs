/*
 * Wraps a world definition for custom serialization; the ISerializable constructor and
 * GetObjectData read and write it under the same "world_def" key, so both names must stay equal.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization;

[Serializable]
public class WorldSaveData : ISerializable {
		
	public WorldDefinition worldDef;

	public WorldSaveData() {
	}

	public WorldSaveData(SerializationInfo info, StreamingContext ctxt) {
		worldDef = (WorldDefinition)info.GetValue("world_def", typeof(WorldDefinition));
	}

    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
        info.AddValue("world_def", worldDef);
    }
}
