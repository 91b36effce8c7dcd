using System;
using System.Collections.Generic;

[System.Serializable]
public class WorldStage
{
    public bool bPreSpawned = false;
    public List<PatternSelection> mStageSpawnPatterns;

    public bool IsPreSpawned() { return bPreSpawned; }
    /// <summary>
    /// How many patterns a stage picks at random; fewer when not enough are valid, and the
    /// follow-up patterns of their sequences come on top.
    /// </summary>
    public static int NUM_PATTERNS_PER_STAGE = 8;
}
