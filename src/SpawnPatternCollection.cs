/*
 * Holds a serializable list of ChunkSpawnPattern entries as one collection.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SpawnPatternCollection
{
	public List<ChunkSpawnPattern> mPatterns = new List<ChunkSpawnPattern>();
}
