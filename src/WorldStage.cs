using System;
using System.Collections.Generic;

[System.Serializable]
public class WorldStage
{
    public bool bPreSpawned = false;
    public List<PatternSelection> mStageSpawnPatterns;

    public bool IsPreSpawned() { return bPreSpawned; }
    /// <summary>
    /// Fixed count of pattern selections each stage is built with.
    /// </summary>
    public static int NUM_PATTERNS_PER_STAGE = 8;
}
