using System.Collections.Generic;

using UnityEngine;


public class SpawnedChunk
{
    public int gridX;
    public int gridY;
    public int nextSpawnRow;    //where we should start spawning this chunk next
    /// <summary>
    /// -1 means no pattern has been assigned.
    /// </summary>
    public int mPatternIdx = -1;
    public bool spawned;         //had we ever fully spawned it before?

    public BuildingPool activeBuildings;

    public int mSourceStage;
    /// <summary>
    /// One bit per pattern type for each visible row; a set bit means that type was already
    /// spawned.
    /// </summary>
    public byte[] chunkSpawnedBits;   //for each visible row, spawn flags for types in pattern file - true if spawned
    public int spawnChunkID;
}

public class BuildingPool
{
    public Stack<SpawnObjectScriptBase> mPool = new Stack<SpawnObjectScriptBase>(150);
}
