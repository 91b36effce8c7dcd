/*
 * Plain data types that describe playable worlds: metadata, local file location, precache state
 * and DLC info, with subclasses for local and mod worlds. Editor environment overrides, saved
 * world position and per-round score counters are also kept here. Only IsBuiltInWorld and the
 * LocalWorldData constructor contain logic; the rest are fields set by other code.
 */
using System;
using UnityEngine;

public class LocalFile
{
	public string name;
	public string folder;
}

public class PlatformWorldInfoDetails
{
	
}

public class WorldInfo
{
	public string objectId;
	public string name;
	public string author = "";
	public string description;
	public string previewImgFile;
	public bool hasLeaderboards;
	public bool optimizedLoad;
	public float rating;
	public int numRatings;
	public int version = 1;
	public bool showInMainMenu;
	public bool showInEditorSelection;

	public Texture2D previewTexture;
	public ItemID requiredItemID;
	public PlatformWorldInfoDetails platformDetails;

	/// <summary>
	/// New entries start as not precached.
	/// </summary>
	public PrecacheState precacheMetadataState = PrecacheState.NotPrecached;
	public WorldSaveData cachedWorldData;

	public IDLCItem dlcInfo;
	/// <summary>
	/// Created eagerly so that the constructor below and IsBuiltInWorld can use its fields without
	/// a null check.
	/// </summary>
	public LocalFile localFile = new LocalFile();
	public string dlcHint = string.Empty;

	public enum PrecacheState
	{
		NotPrecached, Precached, Loading
	}

	public bool IsBuiltInWorld()
	{
		// This is a substring test, so any folder path that contains the built-in directory
		// counts; a null folder returns false.
		return localFile.folder != null && localFile.folder.Contains(GameState.BUILTIN_WORLD_DIR);
	}
}

public class LocalWorldData : WorldInfo
{
	public LocalWorldData(string Name, string Description, string FileName, string folder, bool showInMainMenu = true, bool showInEditorSelection = true, bool hasLeaderboard = true, ItemID requiredItem = ItemID.Undefined, bool optimizedLoad = false)
	{
		name = Name;
		description = Description;
		localFile.name = FileName;
		localFile.folder = folder;
		this.optimizedLoad = optimizedLoad;
		this.showInMainMenu = showInMainMenu;
		this.showInEditorSelection = showInEditorSelection;
		requiredItemID = requiredItem;
		hasLeaderboards = hasLeaderboard;

		// Must run after localFile.name is set, because the hint is derived from the file name.
		this.dlcHint = Platform.GetDLCHintFromFile(localFile.name);
	}
}

public class ModWorldData : WorldInfo
{
	public ModWorldData()
	{
	}
}

public class GameEnvironmentOverride
{
	public string fileName;
	public string filePath;

	public WorldEditor.WorldEditorState returnToEditModeEditorState;

	/// <summary>
	/// Both indices start at -1 until other code sets them.
	/// </summary>
	public int startStageIndex = -1;
	public int patternIndex = -1;
}

public class SavedWorldState
{
	public WorldInfo worldInfo;
	public int region;
}

/// <summary>
/// Counters for one round of play, kept as public fields and updated by other code.
/// </summary>
public class CurrentRoundStats
{
	public long score;
	public long currentRegionScore;
	public float pointRemainder;
	public int multiplier;
	public int trisCollected;
	public int trisCollectedThisRegion;
	public int levelUpTriRewardTotal;
	public int barrelRollsThisRegion;
	public int trisCollectedInAir;
	public int triComboCount;
	public double distance;
	public int intDistance;
	public int intAirDistance;
	public float m_MeasuredFramerate;
	public int speedBoostsCollectedInAir;
	public int currentRegionSpeedBoostsCollected;
	public float currentRoundDistanceTraveledInAir;
	public int coinsCollectedInAir;
	public int currentRoundMaxMultiplier;
	public int extraPoints;
	public float prevXPos;
	public double lastFrameDistance;
	public bool bCurrentRegionTurnedLeft;
	public bool bCurrentRegionTurnedRight;
	public float roundStartTime;
	public int numJumpPowerups;
	public int numShieldPowerups;
	public bool enteredPortal;
	public bool[] foundCollectibles;
	public bool[] spawnedCollectibles;
}
