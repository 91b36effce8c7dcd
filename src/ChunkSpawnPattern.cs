using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// One chunk's layout of objects, with the regions it may appear in, its weight among them and
/// the pattern that follows it in a sequence.
/// </summary>
[Serializable]
public class ChunkSpawnPattern
{
	/// <summary>
	/// Kept sorted by gridIdx.
	/// </summary>
	public List<WorldObj> spawnObjects = new List<WorldObj>();

	/// <summary>
	/// Below 0, the pattern only appears inside a sequence.
	/// </summary>
	public int mMinStage = 0;

	/// <summary>
	/// -1 means no limit.
	/// </summary>
	public int mMaxStage = -1;

	public float mStageFrequency = 1.0f;

	/// <summary>
	/// The next pattern of the sequence as the editor shows it, counted from 1; 0 means none.
	/// </summary>
	public int mNextPatternUserInput = 0;

	[NonSerialized]
	[XmlIgnore]
	public int[] mClassCounts;

	[NonSerialized]
	[XmlIgnore]
	public byte[] mSpawnFootprint = new byte[WorldSpawnManager.mChunkSubgridSubdivisions * WorldSpawnManager.mChunkSubgridSubdivisions];

	/// <summary>
	/// Index of the next pattern of the sequence; below 0 means none.
	/// </summary>
	public int nextPatternIdx
	{
		get { return mNextPatternUserInput - 1; }
	}
}
