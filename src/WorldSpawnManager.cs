/*
 * Generates world objects in square grid chunks ahead of a player who moves along +x, and recycles
 * them once they fall behind. Each chunk is GridSize() wide and split into a 64 by 64 subgrid, and
 * a fixed set of NUM_CHUNKS slots is reused. StartRound picks the spawn patterns for a stage and
 * fills a pool of inactive objects for each object class; on the first use of a world definition
 * it also creates the player, the chunk slots and the pools. Each frame, Update calls
 * PostPlayerUpdate, which tracks the player's grid square and recycles chunks that are out of
 * range. It assigns patterns to new squares through SpawnChunk, and UpdateChunkSpawning then
 * builds pattern rows a few objects at a time. The same component also runs stage progression, the
 * pools for clouds, whizby sounds and powerup hit effects, the AI ship timer, and a shift of the
 * scene back toward the x origin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ThinksquirrelSoftware.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

public class WorldSpawnManager : MonoBehaviour
{
    /// <summary>
    /// Recycled objects whose disable was deferred wait here. PostPlayerUpdate drains up to four
    /// per frame, and a round restart drains the whole queue.
    /// </summary>
    private Queue<SpawnObjectScriptBase> toBeDisabled = new Queue<SpawnObjectScriptBase>(300);
    /// <summary>
    /// Holds the queue length after each drain, so other code can see how many deferred disables
    /// are still waiting.
    /// </summary>
    public int numPendingDisables = 0;

    public int mMaxBuildingsPerChunk = 75;
    /// <summary>
    /// A subgrid row is built only when its world x lies no more than this distance ahead of the
    /// player (see UpdateChunkSpawning).
    /// </summary>
    public float mBuildingSpawnDistance;
    public int mStartBuildingsPerChunk;
    public float mMaxDifficultySpread = 25f;
    public float mStartDifficulty;
    public float mDifficultyIncreasePerStage;
    public AIShip m_AIShipPrefab;

    [NonSerialized]
    public WorldDefinition worldDef;

    /// <summary>
    /// Number of rows along x, and of columns along z, in each chunk. A subgrid index is row * this
    /// + col, so with 64 the indices run from 0 to 4095, and row 2, column 5 gives 133.
    /// </summary>
    public static int mChunkSubgridSubdivisions = 64;
    float mTotalPatterns = 0;

    public GameObject[] m_DailyCollectiblePrefabs;

    public GameObject mFootprintDebugPrefab = null;
    public bool bDrawDebugBuildingFootprints = false;


    List<GameObject> mRoundCleanupObjects = new List<GameObject>(30);
    /// <summary>
    /// Live count of objects per GE_Spawn id. RegisterSpawnEventForObjectDef raises it, and
    /// recycling an object that carries a GE_SpawnID lowers it.
    /// </summary>
    Dictionary<string, int> spawnedCountsByObjectID = new Dictionary<string, int>();
    /// <summary>
    /// One stack of inactive pooled objects per object-definition class index. SpawnObjectsForWorld
    /// sizes it, and it must exist before any pre-spawn or recycle call.
    /// </summary>
    BuildingPool[] mBuildingPoolBuckets;

    int subGridSubdiv = 0;
    float subGridWidth = 0;

    /// <summary>
    /// Maps a class index to the number of GE_Spawn events that name it. PreSpawnBuildingBuckets
    /// only checks whether a key is present, and adds a flat 20 objects to that class's pool.
    /// </summary>
    Dictionary<int, int> extraSpawnAmounts;

    public PowerupPrefabInfo[] mPowerupPrefabs;
    public float mPowerupSpawnDistance;
    public float mPowerupDistanceFrequency;
    float DistanceSincePowerupSpawn;

    public GameObject mWaterPrefab;
    public GameObject mWaterPrefab_Transparent;
    GameObject mWaterObj;

    /// <summary>
    /// Indexed by (int)Powerup.mType and sized by the number of ItemID names. An entry stays null
    /// for any type whose prefab has no hit effect.
    /// </summary>
    Queue<ParticleSystem>[] mPowerupEffectPools;
    int[] PowerupPrefabIndices;

    public bool playerShipChanged;

    GameObject mGroundPrefab;

    /// <summary>
    /// Fixed slots for chunks, reused in place. A slot is free while spawned is false, and
    /// gridX/gridY name the square it currently covers.
    /// </summary>
    SpawnedChunk[] mChunks;
    /// <summary>
    /// Raised once for each chunk that receives a pattern, and stamped onto that chunk as its
    /// spawnChunkID.
    /// </summary>
    int globalSpawnChunkID;
    /// <summary>
    /// True while SpawnChunks runs, which stops PostPlayerUpdate from re-entering
    /// UpdatePlayerSquare.
    /// </summary>
    bool spawningChunks;
    int currentStageNumBlocks;
    /// <summary>
    /// The Rect axes are swapped: its x and width cover world z, and its y and height cover world
    /// x.
    /// </summary>
    Rect mPotentialCollisionRect;

    /// <summary>
    /// Far-off position where pooled clouds, effects and pre-spawned objects are created, away from
    /// play.
    /// </summary>
    public static Vector3 RECYCLE_LOC = new Vector3(-10000, 0, -10000);
    public static string TAG_BUILDINGS = "buildings";
    public static string TAG_DELETE_ME = "delete_me";
    public static string TAG_RECYCLED_POWERUP = "recycled_powerups";
    public static string TAG_ACTIVE_POWERUP = "spawned_powerups";

    /// <summary>
    /// SpawnChunks asks for 7 squares and GridChunkIsInRange keeps a 3 by 3 window, so 12 slots
    /// leave spare room while old slots are freed.
    /// </summary>
    public static int NUM_CHUNKS = 12;

    /// <summary>
    /// Sentinel values far from any real square, so the first UpdatePlayerSquare always counts as a
    /// move.
    /// </summary>
    private int mPlayerGridX = -100;
    private int mPlayerGridY = -100;
    /// <summary>
    /// Stays -1 until AdvanceStage runs, and Update does nothing while it is -1.
    /// </summary>
    private int currentStage = -1;


    /// <summary>
    /// Row-major layout: with 64 subdivisions, row 1, column 0 is index 64.
    /// </summary>
    static public int GetSpaceIndex(int row, int col)
    {
        int w = mChunkSubgridSubdivisions;
        return row * w + col;
    }

    public Player player
    {
        get
        {
            return mPlayer;
        }
        set
        {
            mPlayer = value;
        }
    }

    /// <summary>
    /// Padding used by the collision rect so that objects up to this size beside the path are
    /// included.
    /// </summary>
    float MAX_BUILDING_SIZE = 100;

    public float GridSize()
    {
        return SpawnPatternUtils.mGridSize;
    }

    public int CurrentStage()
    {
        return currentStage;
    }

    // for debugging / testing only
    public void OverrideStage(int stage)
    {
        // Changes only the number. No patterns, pools or grid counters are rebuilt.
        currentStage = stage;
    }

    public int GetStageGridProgress()
    {
        return currentStageGridProgress;
    }

    public int GetStageGridRemaining()
    {
        return currentStageGridRemaining;
    }

    public float GetGridSubdivSize()
    {
        return subGridWidth;
    }

    public void AddRoundCleanupObj(GameObject obj)
    {
        mRoundCleanupObjects.Add(obj);
    }

    public static void StaticInit()
    {

    }

    void Update()
    {
        // Skipped before the first stage starts, and whenever time is paused (deltaTime of 0).
        if (currentStage > -1 && Time.deltaTime > 0)
        {
            PostPlayerUpdate();
        }
    }

    public void PostPlayerUpdate()
    {
        // In edit mode nothing here runs: timers, chunk streaming, clouds and movement updates all
        // stop.
        if (GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode)
        {
            return;
        }

        // This region timer is compared against the AI ship delay in UpdateAIShipSpawn, and
        // AdvanceStage resets it.
        m_CurrentRegionTimeElapsed += Time.deltaTime;
        UpdateAIShipSpawn();

        // The shadow plane follows the player at ground height, and SetupShadowComponent hands it
        // to PlaneShadow components as their projection plane.
        mShadowPlaneObj.transform.position = new Vector3(mPlayer.transform.position.x, 0.0f, mPlayer.transform.position.z);

        // Chunk bookkeeping runs only when no SpawnChunks pass is in progress.
        if (mPlayer && !spawningChunks)
        {
            UpdatePlayerSquare();
        }

        // Spreads the cost of deferred disables over frames: at most four queued objects are
        // turned off per frame.
        int maxObjectsToDisable = 4;
        ProcessDisableStack(maxObjectsToDisable);

        Vector3 CurrentPosition = mPlayer.transform.position;
        Vector3 PotentialPosition = CurrentPosition + mPlayer.mDesiredVelocity * .1f;

        // Only need in the player's pathway basically and double the max size to include ramps 
        float width = (PotentialPosition.x - CurrentPosition.x + 2f * MAX_BUILDING_SIZE);
        // The rect looks 0.1 s ahead along the desired velocity. For example, player at x 100, z
        // 50 with velocity (200,0,0) gives a potential x of 120. The rect then starts at z -50 and
        // x 0, with width 200 (along z) and height 220 (along x).
        mPotentialCollisionRect = new Rect(Mathf.Min(CurrentPosition.z, PotentialPosition.z) - MAX_BUILDING_SIZE, CurrentPosition.x - MAX_BUILDING_SIZE,
                                           Mathf.Abs(PotentialPosition.z - CurrentPosition.z) + 2f * MAX_BUILDING_SIZE, width);

        // The per-frame travel distance feeds both spacing counters: clouds spawn every 600 units,
        // and the powerup counter resets each round.
        DistanceSinceCloudSpawn += (float)mPlayer.LastFrameDist();
        DistanceSincePowerupSpawn += (float)mPlayer.LastFrameDist();
        UpdateClouds();

        // Builds a 90 degree wedge that opens toward +x, with its apex 10 units behind the player.
        // Unity normalizes the plane normals, so a point 100 units to the player's +z side lies
        // about 63.6 units behind the right plane.
        Vector3 nearClipPoint = mPlayer.transform.position + new Vector3(-10f, 0, 0);
        Vector3 leftNorm = new Vector3(0.7f, 0, 0.7f);
        Vector3 rightNorm = new Vector3(0.7f, 0, -0.7f);

        playerLeftVisPlane = new Plane(leftNorm, nearClipPoint);
        playerRightVisPlane = new Plane(rightNorm, nearClipPoint);

        // Runs after the visibility planes for this frame are rebuilt.
        MovementManager.UpdateAll();

        // The water object slides with the player at y 0, so one finite mesh covers the view.
        if (mWaterObj)
        {
            Vector3 waterMovePos = mPlayer.transform.position;
            waterMovePos.y = 0;
            mWaterObj.transform.position = waterMovePos;
        }

    }

    Plane playerLeftVisPlane, playerRightVisPlane;

    /// <summary>
    /// An object counts as relevant unless it lies more than checkRadius behind either wedge plane.
    /// A larger radius therefore keeps large objects near the edges.
    /// </summary>
    public bool ObjectIsRelevantToPlayer(Vector3 objPos, float checkRadius)
    {
        if (playerLeftVisPlane.GetDistanceToPoint(objPos) < -checkRadius)
        {
            return false;
        }
        if (playerRightVisPlane.GetDistanceToPoint(objPos) < -checkRadius)
        {
            return false;
        }
        return true;
    }

    public void AddToDisableStack(SpawnObjectScriptBase obj)
    {
        toBeDisabled.Enqueue(obj);
    }

    /// <summary>
    /// Dequeues up to maxToDisable entries. An entry is disabled only if it still exists and is
    /// still marked recycled; GetBuildingFromBucket clears that flag when it reuses an object, so
    /// an object taken back out of the pool stays active.
    /// </summary>
    void ProcessDisableStack(int maxToDisable)
    {
        int numToDisable = toBeDisabled.Count < maxToDisable ? toBeDisabled.Count : maxToDisable;

        for (int i = 0; i < numToDisable; i++)
        {
            SpawnObjectScriptBase obj = toBeDisabled.Dequeue();

            if (obj != null && obj.recycled)
            {

                EnableSpawnableObject(obj, false);
            }
        }

        // Holds the remaining count after this drain.
        numPendingDisables = toBeDisabled.Count;
    }

    public float mDefaultTimeBetweenStages;
    public float mDefaultStageTime;

    /// <summary>
    /// Has two modes. With exitingMode set, the player, pools, clouds, effects and score texts are
    /// destroyed. Otherwise chunk objects go back to their buckets and only what cannot be pooled
    /// is destroyed, ready for a new round with the same world.
    /// </summary>
    public void CleanupWorld(bool exitingMode)
    {
        CameraShake.CancelShake();

        if (mPlayer)
        {
            mPlayer.CleanupRound();
            if (exitingMode)
            {
                // DestroyImmediate removes the player at once rather than at the end of the frame.
                DestroyImmediate(mPlayer.gameObject);
            }
        }

        // Passing exitingMode means exiting destroys both chunk objects and bucket contents, while
        // a restart recycles chunk objects into buckets and keeps them.
        CleanupAllStages(exitingMode);

        RecycleAllClouds();

        // Stops every coroutine on this component, including any pre-spawn still running. The
        // restart branch below starts RestartWorldCleanup after this point, so that coroutine
        // survives.
        StopAllCoroutines();

        if (exitingMode)
        {
            Destroy(mShadowPlaneObj);

            while (mCloudPool.Count > 0)
            {
                Destroy(mCloudPool.Dequeue().gameObject);
            }

            toBeDisabled.Clear();

            Powerup.ResetAllPowerupsList();

            CleanupAllInWorldScoreData();
        }
        else
        {
            // On a restart the floating score texts are rebuilt, and every deferred disable is
            // flushed at once instead of four per frame.
            InitializeInWorldScores();
            ProcessDisableStack(toBeDisabled.Count);
        }

        int numDestroyed = 0;
        int numRecycled = 0;

        // A round cleanup object with a class index is pooled: it goes back to its bucket if it is
        // not there already, and is destroyed only when exiting. An object without a class index
        // is always destroyed.
        for (int i = 0; i < mRoundCleanupObjects.Count; i++)
        {
            if (mRoundCleanupObjects[i])
            {
                SpawnObjectScriptBase spawnObj = mRoundCleanupObjects[i].GetComponent<SpawnObjectScriptBase>();
                bool isPooled = false;
                if (spawnObj && spawnObj.classIdx != -1)
                {
                    if (spawnObj.recycled == false)
                    {
                        RecycleBuildingIntoBucket(spawnObj, spawnObj.classIdx, true, false);
                        numRecycled++;
                    }
                    isPooled = true;
                }

                if (exitingMode || !isPooled)
                {
                    Destroy(mRoundCleanupObjects[i]);
                    numDestroyed++;
                }
            }
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Round cleanup: Destroyed " + numDestroyed + " and recycled " + numRecycled);
        }

        mRoundCleanupObjects.Clear();

        m_AIShip = null;

        // Exiting tears down the powerup pools, effect pools, water and whizby sounds. A restart
        // instead starts RestartWorldCleanup to release assets freed by this cleanup.
        if (exitingMode)
        {
            Powerup_RandomSpawner.DestroyPools();
            DestroyPowerupFXPools();

            if (mWaterObj)
            {
                Destroy(mWaterObj);
            }

            while (WhizbyObjects.Count > 0) { Destroy(WhizbyObjects.Pop()); }
        }
        else
        {
            // Let all the cleanup kick in before re-loading everything
            StartCoroutine(RestartWorldCleanup());
        }
    }

    IEnumerator RestartWorldCleanup()
    {
        // Waits for the unload of unused assets to finish before the garbage collector runs.
        yield return Resources.UnloadUnusedAssets();

        // Then, run GC to get any leftover objects that were unloaded
        GC.Collect();
    }

    List<FloatingScoreText> skyScoreData = new List<FloatingScoreText>();

    /// <summary>
    /// Destroys every floating score text still alive and empties the list. Entries that were
    /// already destroyed are skipped.
    /// </summary>
    void CleanupAllInWorldScoreData()
    {
        for (int i = 0; i < skyScoreData.Count; i++)
        {
            if (skyScoreData[i] && skyScoreData[i].gameObject)
            {
                Destroy(skyScoreData[i].gameObject);
            }
        }
        skyScoreData.Clear();
    }


    /// <summary>
    /// Reads the saved ship and trail indices (default 0) and indexes mPlayerPrefab directly, so
    /// the saved ship index must lie within that array. Any existing player is destroyed first.
    /// </summary>
    public void InitializePlayer(WorldDefinition worldDef)
    {
        int shipIdx = 0;
        int trailIdx = 0;


        shipIdx = SaveGame.GetInt("ShipIndex", 0);
        trailIdx = SaveGame.GetInt("TrailIndex", 0);


        if (mPlayer != null)
        {
            Destroy(mPlayer.gameObject);
        }

        GameObject prefabToSpawn = GameState.Instance().mPlayerPrefab[shipIdx].gameObject;

        mPlayer = Instantiate(prefabToSpawn, GameState.Instance().mPlayerStartPoint.transform.position, Quaternion.identity).GetComponent<Player>();
        mPlayer.name = "Player";
        mPlayer.SetupTrails(trailIdx);
        mPlayer.InitGameMode(worldDef.playerDef);
    }

    public void SpawnObjectsForWorld(WorldDefinition worldDef)
    {
        // InitClouds reads worldDef, so StartRound must set worldDef before calling this method.
        InitClouds();
        InitPowerupFX();
        InitializePlayer(worldDef);

        if (!mPlayer)
        {
            Debug.LogError("Couldn't spawn player!");
            return;
        }

        GameObject skyRootObject = GameState.Instance().mHorizon;
        if (skyRootObject)
        {
            skyRootObject.SetActive(worldDef.showHorizon);
        }

        // whizby sounds - first
        CreateWhizByObjects();

        // Water replaces the ground: the ground object is shown only when water is off and the
        // definition asks for ground.
        bool waterEnabled = worldDef.groundIsWater;
        bool groundEnabled = !waterEnabled && worldDef.showGround;

        GameState.Instance().mGroundObject.SetActive(groundEnabled);

        if (waterEnabled)
        {
            if (worldDef.hasBakedReflections)
            {
                mWaterObj = Instantiate(mWaterPrefab_Transparent);
            }
            else
            {
                mWaterObj = Instantiate(mWaterPrefab);
            }
        }

        // Creates every chunk slot up front with a sentinel gridX. A later restart reuses these
        // slots rather than creating new ones.
        mChunks = new SpawnedChunk[NUM_CHUNKS];
        for (int i = 0; i < NUM_CHUNKS; i++)
        {
            SpawnedChunk chunk = new SpawnedChunk();
            chunk.gridX = -100;
            chunk.activeBuildings = new BuildingPool();
            chunk.activeBuildings.mPool = new Stack<SpawnObjectScriptBase>(175);

            mChunks[i] = chunk;
        }

        // One empty bucket per object definition. PreSpawnBuildingBuckets fills them later.
        int numClasses = worldDef.ObjectDefinitions.Count;
        mBuildingPoolBuckets = new BuildingPool[numClasses];
        for (int i = 0; i < numClasses; i++)
        {
            mBuildingPoolBuckets[i] = new BuildingPool();
        }

        // iterate through events and determine if any of the objects are required to spawn right away
        GameEventGroup rootEvent = worldDef.gameEvents.rootGroup;
        // Depth-first walk over the event tree that counts GE_Spawn events per object class. For
        // example, two GE_Spawn events anywhere in the tree that name the same object give that
        // class a count of 2.
        Stack<GameEventBase> eventStack = new Stack<GameEventBase>();
        eventStack.Push(rootEvent);

        int numObjectSpawnEvents = 0;

        // init extra spawn amounts
        extraSpawnAmounts = new Dictionary<int, int>();

        while (eventStack.Count > 0)
        {
            GameEventBase ev = eventStack.Pop();
            // The exact type comparison means only GE_Spawn itself is counted, not types derived
            // from it.
            if (ev.GetType() == typeof(GE_Spawn))
            {
                GE_Spawn geSpawn = ev as GE_Spawn;
                int index = worldDef.GetSpawnObjectIndex(geSpawn.spawnObjRef.objectID);
                if (index >= 0)
                {

                    if (extraSpawnAmounts.ContainsKey(index))
                    {
                        extraSpawnAmounts[index]++;
                    }
                    else
                    {
                        extraSpawnAmounts.Add(index, 1);
                    }

                    numObjectSpawnEvents++;
                }
                else
                {
                    Debug.LogWarning("GE_Spawn event referenced invalid object class: " + geSpawn.spawnObjRef.objectID);
                }
            }
            // Every event's children are pushed, whatever its type, so GE_Spawn events nested
            // under groups are reached.
            List<GameEventBase> children = ev.GetChildrenEvents();
            if (children != null)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    eventStack.Push(children[i]);
                }
            }
        }

        InitializeInWorldScores();
    }


    void InitializeInWorldScores()
    {
        // Runs only for worlds with leaderboards. Old texts are destroyed first, so repeated calls
        // do not stack texts.
        if (GameState.Instance().currentMasterWorldInfo.hasLeaderboards)
        {
            CleanupAllInWorldScoreData();
            
            StartCoroutine(
                GameState.Instance().GetInWorldPlayerHighscores(
                    (List<FloatingScoreData> scoreData) =>
                        {
                            for (int i = 0; i < scoreData.Count; i++)
                            {
                                // Only scores above 5000 get a floating text. The texts are
                                // collected in skyScoreData so they can be teleported and
                                // destroyed later.
                                if (scoreData[i].score > 5000L)
                                {
                                    FloatingScoreText fstext = (Instantiate(GameState.Instance().floatingTextPrefab, Vector3.zero, Quaternion.identity) as GameObject).AddComponent<FloatingScoreText>();
                                    skyScoreData.Add(fstext);
                                    fstext.Initialize(scoreData[i]);
                                }
                            }
                        }));
        }
    }


    /// <summary>
    /// Remaining counts squares until the next stage change. Progress starts negative during the
    /// gap between stages and reaches 0 where the stage's patterned chunks begin.
    /// </summary>
    int currentStageGridRemaining = 0;
    int currentStageGridProgress = 0;
    public void StartRound(WorldDefinition WorldDef)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("WorldSpawnManager.StartRound()");
        }
        // The comparison is by reference: a different definition object gets full first-time
        // setup, while the same one takes the restart path through CleanupWorld(false).
        bool firstTimeSpawning = (worldDef != WorldDef);
        worldDef = WorldDef;
        nextSpawnChunkIdx = 0;
        ShaderModel = SystemInfo.graphicsShaderLevel;

        // For example, if GridSize() were 640, each subgrid row and column would be 10 units wide.
        subGridWidth = GridSize() / mChunkSubgridSubdivisions;

        mCloudColor = Color.white;

        if (mShadowPlaneObj == null)
        {
            mShadowPlaneObj = new GameObject("ShadowPlaneObj");
        }

        // setting up one stage that's unique for each player and seed.. also having all patterns available..
        stageCaches = new WorldStage[1];
        // Only one stage cache exists, and stageCacheIndex stays 0, so all stages share it.
        for (int i = 0; i < 1; i++)
        {
            WorldStage stage = new WorldStage();
            stageCaches[i] = stage;
        }

        stageCacheIndex = 0;

        // for starting a new round
        if (!firstTimeSpawning)
        {
            CleanupWorld(false);
        }

        if (firstTimeSpawning)
        {
            SpawnObjectsForWorld(WorldDef);
        }
        else if (playerShipChanged)
        {
            InitializePlayer(WorldDef);
            playerShipChanged = false;
        }

        currentStage = -1;

        // has the game been requested to start on a specific stage by overriding...?
        GameEnvironmentOverride gameOverride = GameState.Instance().overrideParms;

        // By default the player starts 3 squares before the first patterned square.
        int startStageGridOffset = 3;
        if (gameOverride != null)
        {
            if (gameOverride.startStageIndex > -1)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Doing some special grid offset logic based on overrideParms...");
                }

                // Set one below the requested stage, because AdvanceStage(true) adds one.
                currentStage = (gameOverride.startStageIndex - 1);

                // Set player on the current stage boundary grid line if we're respawning or starting in the portal world
                if (GameState.Instance().returningFromPortalWorld)
                {
                    // When returning from the portal world, the lead-in equals the normal gap
                    // between stages, which puts the player on a stage boundary.
                    startStageGridOffset = CalcBlocksForMinTime(mDefaultTimeBetweenStages);
                }
                else
                {
                    startStageGridOffset = startStageGridOffset + 4;
                }
            }
        }

        mPlayer.StartRound(GameState.Instance().roundStats, worldDef.playerDef);

        // Seeds the random source from the date seed before patterns are chosen, so a given date
        // seed gives the same choices.
        GameRandom.Init(GameState.Instance().GetDateSeed());

        // Chooses patterns for the stage AdvanceStage is about to enter and fills the pools. With
        // delayed false, the coroutine never yields before it marks the stage pre-spawned, so the
        // pools are full by the time StartCoroutine returns and AdvanceStage does not repeat the
        // work.
        PreSpawnBuildingsForStage(currentStage + 1, false);
        bool firstStage = currentStage == -1;

        // toggle buildings with intro on whether or not they're needed for this round
        GameObject introObj = GameState.Instance().introBuilding;
        if (introObj)
        {
            introObj.SetActive(firstStage);
        }

        // AdvanceStage sets the grid counters from the between-stage gap, but the next two lines
        // replace them with the round's own start offset.
        AdvanceStage(true);

        // For example, a 20-square stage with the default offset of 3 gives remaining 23 and
        // progress -3.
        currentStageGridRemaining = currentStageNumBlocks + startStageGridOffset;
        currentStageGridProgress = -startStageGridOffset;

        // A sentinel x of -30 forces UpdatePlayerSquare to treat the player as having moved, so
        // the first chunks spawn immediately.
        mPlayerGridX = -30;
        mPlayerGridY = 0;

        UpdatePlayerSquare();

        DistanceSinceCloudSpawn = 0;
        DistanceSincePowerupSpawn = 0;
        Powerup_RandomSpawner.ResetRound(this);
        UserWorldPortal.ResetRound();

        MovementManager.Cleanup();
    }

    private AIShip SpawnAIShip(int collectiblesCollected)
    {
        // The ship is added to the round cleanup list, so CleanupWorld removes it with everything
        // else from the round.
        AIShip aiShip = Instantiate(m_AIShipPrefab);
        AddRoundCleanupObj(aiShip.gameObject);
        aiShip.Initialize(mPlayer, mPlayer.Stage(), collectiblesCollected);
        return aiShip;
    }

    // Calculates how many grid blocks the player covers in the given time at the current stage speed
    int CalcBlocksForMinTime(float minTime)
    {
        // Rounds up. For example, speed 300, grid size 600 and 5 seconds give 2.5, which becomes 3
        // squares.
        return (int)Mathf.Ceil(mPlayer.CurrentStageSpeed() * (1.0f / GridSize()) * minTime);
    }

    public bool GetPositionGridPointAndChunk(Vector3 pos, out int gridX, out int gridY, out int outChunkIdx)
    {
        // Floor, not truncation, so x -1 maps to square -1 rather than 0.
        gridX = (int)Mathf.Floor(pos.x / GridSize());
        gridY = (int)Mathf.Floor(pos.z / GridSize());
        // Returns the slot covering that square, whether or not it is marked spawned, or -1 if
        // none does.
        for (int i = 0; i < mChunks.Length; i++)
        {
            if (mChunks[i].gridX == gridX && mChunks[i].gridY == gridY)
            {
                outChunkIdx = i;
                return true;
            }
        }
        outChunkIdx = -1;
        return false;

    }

    public bool GetNearestSubgridIndexWithinChunk(int chunkIndex, Vector3 position, out GridPoint outPoint)
    {
        // Integer truncation gives the cell. The result is not clamped to 0 to 63, and the method
        // always returns true.
        Vector2 chunkOriginPos = new Vector2(mChunks[chunkIndex].gridX * GridSize(), mChunks[chunkIndex].gridY * GridSize());
        int spaceX = (int)((position.x - chunkOriginPos.x) / subGridWidth);
        int spaceY = (int)((position.z - chunkOriginPos.y) / subGridWidth);
        outPoint = new GridPoint(spaceX, spaceY);
        return true;
    }


    void UpdatePlayerSquare()
    {
        Vector3 playerPos = mPlayer.transform.position;

        int prevGridX = mPlayerGridX;
        int prevGridY = mPlayerGridY;

        int gridX = (int)Mathf.Floor(playerPos.x / GridSize());
        int gridY = (int)Mathf.Floor(playerPos.z / GridSize());

        // hold off on negative grid positions during clearing sequence before playing... might need to spawn all chunks on start or something
        gridX = Mathf.Max(gridX, -1);

        mPlayerGridX = gridX;
        mPlayerGridY = gridY;

        bool PlayerMovedToNewSquare = (prevGridX != mPlayerGridX || prevGridY != mPlayerGridY);
        // Progress is counted only when the player moves forward in x while playing. Sideways or
        // backward moves only restream chunks.
        bool NeedsCleanup = PlayerMovedToNewSquare && mPlayerGridX > prevGridX && GameState.Instance().mCurrentState == CurrentGameState.GS_Playing;

        // stopping at short clearing at 0...
        if (NeedsCleanup && currentStageGridProgress == -4 && currentStage > 0)
        {
            // The shift back toward the origin happens only in the gap before a stage after the
            // first one, when progress reaches -4.
            TeleportEverythingToOrigin();
        }

        if (PlayerMovedToNewSquare)
        {
            // Out-of-range slots are freed before SpawnChunks looks for free slots.
            CleanupChunks();
            if (NeedsCleanup)
            {
                currentStageGridRemaining--;
                currentStageGridProgress++;


                // When the stage length override is -1 the stage never advances. Otherwise the
                // stage ends once the remaining count reaches 0.
                if (currentStageGridRemaining == 0 && worldDef.stageLengthOverride != -1)
                {
                    AdvanceStage();
                }
            }

            SpawnChunks();
        }

        // Row building runs on every call, not only on square changes, because rows come into
        // range as the player moves within a square.
        UpdateChunkSpawning();
    }

    void AdvanceStage(bool firstStage = false)
    {
        // A later stage advances only if the game state allows continuing; otherwise the counters
        // stay as they are.
        if (!firstStage && !GameState.Instance().RegionClearedShouldContinue())
        {
            return;
        }

        currentStage++;
        m_CurrentRegionTimeElapsed = 0;

        // reinit seed based on current stage
        GameRandom.Init(GameState.Instance().GetDateSeed() + currentStage);

        // The AI ship is scheduled 10 to 15 seconds into the region, with 10 more seconds after
        // the first stage. The draw is seeded from the date seed plus the stage, so it is
        // repeatable for each stage.
        m_CurrentRegionAIShipSpawnDelay = GameRandom.Range(10.0f, 15.0f);

        if (currentStage > 0)
        {
            m_CurrentRegionAIShipSpawnDelay += 10.0f;
        }

        if (!firstStage)
        {
            // Clearing the flag forces the shared stage cache to choose new patterns and top up
            // the pools below.
            stageCaches[stageCacheIndex].bPreSpawned = false;
            CylelinAnalytics.ClearedRegion(currentStage);
        }

        // Reseeded with the same value, so the cloud roll draws from the start of the stage's
        // sequence.
        GameRandom.Init(GameState.Instance().GetDateSeed() + currentStage);

        if (worldDef.spawnClouds || worldDef.alwaysSpawnClouds)
        {
            mSpawnCloudsThisRound = true;
            // Dense clouds appear always if alwaysSpawnClouds is set, and otherwise only from
            // stage 2 on with a coin flip. Light clouds use one tenth of the configured density,
            // clamped to 0 to 1.
            if (worldDef.alwaysSpawnClouds || (currentStage > 1 && GameRandom.Range(0.0f, 1.0f) > 0.5f))
            {
                mCloudDensity = 1f * Mathf.Clamp(worldDef.cloudDensity, 0, 1);
            }
            else
            {
                mCloudDensity = .1f * Mathf.Clamp(worldDef.cloudDensity, 0, 1);
            }
        }
        else
        {
            mSpawnCloudsThisRound = false;
        }

        if (!stageCaches[stageCacheIndex].IsPreSpawned())
        {
            // The delayed pre-spawn yields between batches, so filling the pools for a new stage
            // is spread over frames during play.
            PreSpawnBuildingsForStage(currentStage, true);
        }

        if (mPlayer)
        {
            mPlayer.AdvanceToStage(currentStage);
        }

        Powerup_RandomSpawner.ChangedRegion(currentStage);

        // Stage length rules: an override of 0 uses the time-based length, a positive override
        // fixes the number of squares, and a negative override gives -1. For example, with an
        // override of -1 and a gap of 3, remaining starts at 2 and never triggers an advance.
        currentStageNumBlocks = CalcBlocksForMinTime(mDefaultStageTime);
        if (worldDef.stageLengthOverride != 0)
        {
            currentStageNumBlocks = worldDef.stageLengthOverride;
        }
        if (worldDef.stageLengthOverride < 0)
        {
            currentStageNumBlocks = -1;
        }

        int numBlocksGridSep = CalcBlocksForMinTime(mDefaultTimeBetweenStages);
        currentStageGridRemaining = currentStageNumBlocks + numBlocksGridSep;
        currentStageGridProgress = -numBlocksGridSep;
    }


    void CleanupChunks()
    {
        // Safe to call before SpawnObjectsForWorld: without slots it only logs.
        if (mChunks == null)
        {
            Debug.LogError("Chunks was NULL in cleanupChunks");
            return;
        }

        for (int Chunk = 0; Chunk < NUM_CHUNKS; Chunk++)
        {
            SpawnedChunk curChunk = mChunks[Chunk];

            if (curChunk.spawned)
            {
                // A slot is freed only when its square has left the window around the player.
                if (!GridChunkIsInRange(mChunks[Chunk].gridX, mChunks[Chunk].gridY))
                {
                    BuildingPool buildings = curChunk.activeBuildings;

                    while (buildings.mPool.Count > 0)
                    {
                        SpawnObjectScriptBase s = buildings.mPool.Pop();
                        // Entries that were already recycled elsewhere, whose index was reset to
                        // -1, are only dropped from this list. Only objects still owned by this
                        // slot go back to their bucket.
                        if (s.spawnedChunkIdx == Chunk)
                        {
                            if (s.classIdx != -1)
                            {
                                // Disabling is deferred here, so leaving a square does not turn
                                // off a whole chunk in one frame.
                                RecycleBuildingIntoBucket(s, s.classIdx, true, true);
                            }
                            else if (Debug.isDebugBuild)
                            {
                                Debug.LogWarning("Couldn't recycle building from active chunk pool");
                            }
                        }
                    }

                    mChunks[Chunk].spawned = false;
                }
            }
        }
    }

    /// <summary>
    /// Empties every chunk slot and resets it to sentinel squares. With destroyBuildings set, chunk
    /// objects and all bucket contents are destroyed; otherwise chunk objects return to buckets and
    /// only the pre-spawned flag is cleared.
    /// </summary>
    void CleanupAllStages(bool destroyBuildings = true)
    {
        if (mChunks != null)
        {
            foreach (SpawnedChunk chunk in mChunks)
            {
                if (chunk == null)
                {
                    Debug.Log("Chunk was null!");
                    continue;
                }
                BuildingPool buildings = chunk.activeBuildings;

                if (destroyBuildings)
                {
                    while (buildings.mPool.Count > 0)
                    {
                        SpawnObjectScriptBase sb = buildings.mPool.Pop();
                        sb.BroadcastRecycledIntoPool();
                        Destroy(sb.gameObject);
                    }
                }
                else
                {
                    while (buildings.mPool.Count > 0)
                    {
                        SpawnObjectScriptBase sb = buildings.mPool.Pop();
                        RecycleBuildingIntoBucket(sb, sb.classIdx, true, false);
                    }
                }
                chunk.mSourceStage = -1;
                chunk.gridX = -1000;
                chunk.gridY = -1000;
                chunk.spawned = false;
            }

            if (destroyBuildings)
            {
                CleanupStage(stageCaches[stageCacheIndex]);
            }
            else
            {
                stageCaches[0].bPreSpawned = false;
            }
        }
    }

    /// <summary>
    /// Destroys every object in every class bucket, skipping entries already destroyed, and marks
    /// the stage as needing a new pre-spawn.
    /// </summary>
    void CleanupStage(WorldStage stage)
    {
        if (mBuildingPoolBuckets == null)
        {
            Debug.Log("Building buckets were null!");
            return;
        }
        SpawnObjectScriptBase building;
        for (int Class = 0; Class < mBuildingPoolBuckets.Length; Class++)
        {

            Stack<SpawnObjectScriptBase> bucket = mBuildingPoolBuckets[Class].mPool;

            while (bucket.Count > 0)
            {
                building = bucket.Pop();
                if (!building)
                {
                    Debug.LogWarning("Building was null for class: " + Class);
                }
                else
                {
                    Destroy(building.gameObject);
                }
            }
        }

        stage.bPreSpawned = false;
    }


    bool GridChunkIsInRange(int gridPosX, int gridPosY)
    {
        // The window covers the player's column and the two ahead in x, plus one row each side in
        // z. For a player at (5,0), square (7,-1) is in range, while (4,0) and (5,2) are not.
        bool yDistWithinRange = (Mathf.Abs(mPlayerGridY - gridPosY) < 2f);
        int colDist = gridPosX - mPlayerGridX;
        bool xDistWithinRange = colDist >= 0 && colDist < 3;
        return yDistWithinRange && xDistWithinRange;
    }

    void SpawnChunks()
    {
        if (mChunks == null)
        {
            Debug.LogError("SpawnChunks encounter null mChunks");
            return;
        }

        // Requests the player's square, then three squares in each of the next two columns.
        // SpawnChunk returns early for squares already spawned.
        spawningChunks = true;
        SpawnChunk(mPlayerGridX, mPlayerGridY, currentStage);
        SpawnChunk(mPlayerGridX + 1, mPlayerGridY, currentStage);
        SpawnChunk(mPlayerGridX + 1, mPlayerGridY - 1, currentStage);
        SpawnChunk(mPlayerGridX + 1, mPlayerGridY + 1, currentStage);
        SpawnChunk(mPlayerGridX + 2, mPlayerGridY, currentStage);
        SpawnChunk(mPlayerGridX + 2, mPlayerGridY - 1, currentStage);
        SpawnChunk(mPlayerGridX + 2, mPlayerGridY + 1, currentStage);

        spawningChunks = false;
    }

    IEnumerator SpawnChunkDelayed(int nFrameDelay, int nGridPosX, int nGridPosY, int stage, bool lastChunk = false)
    {
        // wait the requested number of frames first
        for (int i = 0; i < nFrameDelay; i++)
        {
            // Waits the requested number of frames, then drops the request if the player has moved
            // so that the square is no longer in range.
            yield return null;
        }

        if (!GridChunkIsInRange(nGridPosX, nGridPosY))
        {
            yield break;
        }

        SpawnChunk(nGridPosX, nGridPosY, stage);

        // Only the last chunk in a delayed batch clears the spawningChunks guard.
        if (lastChunk)
        {
            spawningChunks = false;
        }
    }

    void PreSpawnBuildingsForStage(int stageIdx, bool delayed)
    {
        WorldStage stage = stageCaches[stageCacheIndex];
        // Passes the stage's previous selection in so ChooseSpawnPatterns can avoid repeats, and
        // overwrites it with the new selection before the pools are topped up.
        if (!stage.IsPreSpawned())
        {
            ChooseSpawnPatterns(stageIdx, Patterns(), 
                stageCaches[stageCacheIndex].mStageSpawnPatterns, 
                out stageCaches[stageCacheIndex].mStageSpawnPatterns);
            StartCoroutine(PreSpawnBuildingBuckets(delayed, stageIdx, stage.mStageSpawnPatterns));
        }
    }

    static bool IsValidRandomSpawnPattern(int patternIndex, int forStage, List<ChunkSpawnPattern> allPatterns)
    {
        // A pattern override in the game parameters makes exactly that pattern valid for every
        // stage.
        ChunkSpawnPattern pattern = allPatterns[patternIndex];
        GameEnvironmentOverride gameOverride = GameState.Instance().overrideParms;

        // If the pattern and region id override are set, override the spawning result accordingly
        if (gameOverride != null && gameOverride.patternIndex >= 0)
        {
            return gameOverride.patternIndex == patternIndex;
        }

        // A pattern with mMinStage -1 is never chosen at random, only as part of a sequence.
        // mMaxStage -1 means the pattern has no upper stage limit.
        return pattern.mMinStage >= 0 && forStage >= pattern.mMinStage && (pattern.mMaxStage == -1 || forStage <= pattern.mMaxStage);
    }

    public void ChooseSpawnPatterns(int stageIdx, List<ChunkSpawnPattern> allPatterns, List<PatternSelection> previousStagePatterns, out List<PatternSelection> chosenPatterns)
    {
        // Chooses up to NUM_PATTERNS_PER_STAGE valid patterns at random, weights them by stage
        // frequency, and then appends with weight 0 any patterns they chain into through
        // nextPatternIdx.
        int numToChoose = WorldStage.NUM_PATTERNS_PER_STAGE;
        List<int> stagePatterns = new List<int>(allPatterns.Count);

        for (int i = 0; i < allPatterns.Count; i++)
        {
            if (IsValidRandomSpawnPattern(i, stageIdx, allPatterns) && !stagePatterns.Contains(i))
            {
                stagePatterns.Add(i);
            }
        }

        if (previousStagePatterns != null)
        {
            // Remove as many patterns (up to what's in the list) as possible from the last time this was called
            for (int i = 0; i < previousStagePatterns.Count; i++)
            {
                // Drops last stage's patterns while more valid patterns remain than the number to
                // choose. For example, 7 valid, 5 to choose and 5 previous removes 2 and stops at
                // 5. A previous index that is no longer in the list still uses up an iteration.
                if (stagePatterns.Count <= WorldStage.NUM_PATTERNS_PER_STAGE)
                {
                    // Don't let the remaining list drop below the number to choose
                    break;
                }

                int removeIndex = previousStagePatterns[i].patternIdx;
                stagePatterns.Remove(removeIndex);
            }
        }

        chosenPatterns = new List<PatternSelection>(numToChoose * 2);

        int actualNumToChoose = 0;
        for (actualNumToChoose = 0; actualNumToChoose < numToChoose && stagePatterns.Count > 0; actualNumToChoose++)
        {
            // Each chosen entry is removed from the candidates, so no pattern is chosen twice in
            // this pass.
            int chosen = GameRandom.Range(0, stagePatterns.Count);
            float weight = 1.0f;
            chosenPatterns.Add(new PatternSelection(stagePatterns[chosen], weight ));
            stagePatterns.RemoveAt(chosen);
        }
        // With no valid patterns the out list stays empty and the method returns early.
        if (actualNumToChoose == 0)
        {
            Debug.LogError("Couldn't find at last one valid pattern for stage" + stageIdx);
            return;
        }

        // normalize stage weights, so all add up to 1.0
        float totalStageFrequency = 0;
        // Normalizes frequencies to weights that sum to 1. For example, frequencies 1, 1 and 2
        // give 0.25, 0.25 and 0.5. Entries already at 0 are left out.
        for(int i = 0; i < chosenPatterns.Count; i++)
        {
            if (chosenPatterns[i].patternWeight > 0)
            {
                float stageFreq = allPatterns[chosenPatterns[i].patternIdx].mStageFrequency;
                totalStageFrequency += stageFreq;
            }
        }

        if(totalStageFrequency > 0)
        {
            for (int i = 0; i < chosenPatterns.Count; i++)
            {
                if (chosenPatterns[i].patternWeight > 0)
                {
                    float stageFreq = allPatterns[chosenPatterns[i].patternIdx].mStageFrequency;
                    chosenPatterns[i].patternWeight = stageFreq / totalStageFrequency;
                }
            }
        }
        else
        {
            Debug.Log("all chosen patterns for stage had zero weight, punting...");
            // If every frequency is 0, each chosen pattern gets an equal share instead, so
            // GetRandomPatternIndex still has weights to walk.
            AssignWeightsToPatternSet(chosenPatterns, (1.0f / (float)actualNumToChoose));
        }

        // Let's also check for any patterns that need to be spawned in a sequence with these explicitly chosen patterns
        for (int i = chosenPatterns.Count - 1; i >= 0; i--)
        {
            // The loop bound is taken once, so entries appended by sequences are not scanned
            // again. The loop detector is cleared for each chain.
            int curPatternIdx = chosenPatterns[i].patternIdx;
            ChunkSpawnPattern curPattern = allPatterns[curPatternIdx];

            patternSequenceLoopDetector.Clear();

            while (curPattern.nextPatternIdx >= 0 && curPattern.nextPatternIdx < allPatterns.Count)
            {
                int sequenceIdx = curPattern.nextPatternIdx;
                if (patternSequenceLoopDetector.Contains(sequenceIdx))
                {
                    // This is a loop and the sequencing should stop
                    break;
                }

                // 0.0f weight means it won't normally randomly spawn. It must be spawned as part of a sequence
                chosenPatterns.Add(new PatternSelection(sequenceIdx, 0.0f));
                // For example, a chain A to B to C to B appends B and C, then stops when B comes
                // up again.
                patternSequenceLoopDetector.Add(sequenceIdx);
                curPattern = allPatterns[sequenceIdx];
            }
        }
    }

    List<int> patternSequenceLoopDetector = new List<int>(30);

    /// <summary>
    /// Only positive weights are replaced, so sequence-only entries keep 0 and are still never
    /// picked at random.
    /// </summary>
    private static void AssignWeightsToPatternSet(List<PatternSelection> theSet, float weight)
    {
        for (int i = 0; i < theSet.Count; i++)
        {
            if (theSet[i].patternWeight > 0)
            {
                theSet[i].patternWeight = weight;
            }
        }
    }

    bool ValidatePrefabSpawnChoice(PowerupPrefabInfo info, int stageNum)
    {
        // Rejects a powerup choice when its prefab is missing, when it is too close to its last
        // spawn, when it is a boost while the rotation percentage is below 0.15, when a required
        // item is locked, or when it is outside its stage range.
        if (info.Prefab == null)
        {
            Debug.LogError("Prefab info for powerup is null");
            return false;
        }

        double curDistSinceSpawn = 0;

        if (mPerPowerupTypeDistanceSpawned.ContainsKey(info.Prefab))
        {
            curDistSinceSpawn = mPlayer.Distance() - mPerPowerupTypeDistanceSpawned[info.Prefab];
        }

        // A prefab with no record yields 0 and passes; the spacing rule applies only to a positive
        // distance since the last spawn.
        if (curDistSinceSpawn > 0 && curDistSinceSpawn < info.mMinDistanceBetween)
        {
            return false;
        }

        Powerup powerup = info.Prefab.GetComponent<Powerup>();
        if (powerup != null && powerup.mType == Powerup.PowerupType.PT_Boost && GameState.Instance().GetRotationPct() < .15f)
        {
            return false;
        }

        if( info.mRequiredItemUnlock != ItemID.Undefined)
        {
            if (!mPlayer.StatsLogic().IsItemUnlocked(mPlayer.Stats(), info.mRequiredItemUnlock))
            {
                return false;
            }
        }

        return info.mMinStage <= stageNum && (info.mMaxStage == -1 || stageNum <= info.mMaxStage);
    }

    public void WarpPlayerThroughRegion()
    {
        int numRemain = currentStageGridRemaining;

        // calc distance to next spawn boundary
        float progressUntilGridBoundary = GridSize() - (player.transform.position.x % GridSize());

        // Moves the player to the square boundary and then past the remaining squares. For
        // example, grid size 600, x 1450 and 3 remaining gives a move of 350 + 1800, which lands
        // at 3600.
        player.transform.position += Vector3.right * (progressUntilGridBoundary + (numRemain * GridSize()));
        // Set to 1 so that the square change seen in PostPlayerUpdate counts it down to 0 and can
        // trigger AdvanceStage.
        currentStageGridRemaining = 1;

        PostPlayerUpdate();
    }

    public void SpawnRow(int gridX, int gridY, int row, WorldStage stage, int chunkIndex)
    {
        SpawnRowFromPattern(gridX, gridY, row, stage, chunkIndex);
    }

    public void PlayWhizby(Vector3 pos, float timeToPass)
    {
        StartCoroutine(DoWhizby(GetWhizByObj(pos), timeToPass));
    }

    IEnumerator DoWhizby(GameObject whizbyObj, float timeToPass)
    {
        float TIME_TO_HEAR = 0.1f;
        // Starts the sound 0.1 s before the object passes, or at once if less time is left. For
        // example, a timeToPass of 0.5 waits 0.4 s, plays for 0.75 s, then returns the object to
        // the pool.
        yield return new WaitForSeconds(Mathf.Max(0, timeToPass - TIME_TO_HEAR));
        whizbyObj.GetComponent<AudioSource>().Play();
        yield return new WaitForSeconds(0.75f);
        RecycleWhizByObj(whizbyObj);
    }

    public Stack<GameObject> WhizbyObjects = new Stack<GameObject>();

    void CreateWhizByObjects()
    {
        // Any existing sound objects are destroyed before the 10 new ones are created.
        while (WhizbyObjects.Count > 0) { Destroy(WhizbyObjects.Pop()); }

        int numToSpawn = 10;
        for (int i = 0; i < numToSpawn; i++)
        {
            GameObject addObj = Instantiate(mWhooshSoundPrefabObj);
            WhizbyObjects.Push(addObj);
        }
    }

    void RecycleWhizByObj(GameObject whizbyObj)
    {
        whizbyObj.GetComponent<AudioSource>().Stop();
        WhizbyObjects.Push(whizbyObj);
    }

    GameObject GetWhizByObj(Vector3 pos)
    {
        GameObject retObj;
        // An empty pool creates a new object. Recycling pushes that object back, so the pool can
        // grow beyond 10.
        if (WhizbyObjects.Count <= 0)
        {
            retObj = Instantiate(mWhooshSoundPrefabObj);
        }
        else
        {
            retObj = WhizbyObjects.Pop();
        }
        retObj.transform.position = pos;
        return retObj;
    }

    IEnumerator DeleteWhenPlayerPasses(GameObject obj, float passDistance)
    {
        // Checks ten times per second until the player is passDistance past the object in x, then
        // destroys it.
        while (mPlayer.transform.position.x - obj.transform.position.x < passDistance)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Destroy(obj);
    }

    // returns a random pattern index from the current stage's weighted pattern selection
    int GetRandomPatternIndex(int forGridX, int forGridY)
    {
        // Reseeds from the date seed and the grid coordinates, so the pick is tied to the square
        // rather than to call order. A value is then drawn and the cumulative weights walked: with
        // weights 0.25, 0.25 and 0.5 and a value of 0.6, index 2 is returned.
        GameRandom.Init(GameState.Instance().GetDateSeed() + (forGridX * 20) + GameUtilities.Wrap(forGridY, 0, 20));

        float valueInChecking = GameRandom.Range(0.0f, 1.0f);
        float pctChecked = 0;

        int retIndex = 0;
        for (int i = 0; i < stageCaches[stageCacheIndex].mStageSpawnPatterns.Count; i++)
        {
            PatternSelection pattern = stageCaches[stageCacheIndex].mStageSpawnPatterns[i];
            pctChecked += pattern.patternWeight;
            if (pctChecked > valueInChecking)
            {
                break;
            }
            retIndex++;
        }

        if (Debug.isDebugBuild && stageCaches[stageCacheIndex].mStageSpawnPatterns[retIndex].patternWeight == 0)
        {
            Debug.LogError("Error: chose pattern with 0 weight.");
        }

        return retIndex;
    }

    int GetSpawnedChunkForSpace(int gridX, int gridY)
    {
        // Unlike GetPositionGridPointAndChunk, only spawned slots are considered here.
        int spawnedIdx = -1;
        for (int i = 0; i < NUM_CHUNKS; i++)
        {
            if (mChunks[i].spawned)
            {
                if (mChunks[i].gridX == gridX && mChunks[i].gridY == gridY)
                {
                    spawnedIdx = i;
                    break;
                }
            }
        }
        return spawnedIdx;
    }

    public void SpawnChunk(int gridX, int gridY, int stageNum)
    {
        int targetChunk = -1;
        // The scan keeps the last free slot it finds, and returns at once if a spawned slot
        // already covers this square.
        for (int i = 0; i < NUM_CHUNKS; i++)
        {
            if (!mChunks[i].spawned)
            {
                targetChunk = i;
            }

            if (mChunks[i].spawned)
            {
                if (mChunks[i].gridX == gridX && mChunks[i].gridY == gridY)
                {
                    return;
                }
            }

        }

        if (targetChunk != -1)
        {
            SpawnedChunk newChunk = mChunks[targetChunk];
            // The slot is claimed even if no pattern is assigned below, so an empty square is
            // still tracked and not requested again.
            newChunk.spawned = true;

            newChunk.gridX = gridX;
            newChunk.gridY = gridY;
            newChunk.mSourceStage = stageNum;
            newChunk.mPatternIdx = -1;

            int spawnNum = GetStageGridProgress();

            {
                int chunkDiff = gridX - mPlayerGridX;

                bool testChunk = false;


                // A pattern is assigned only at or past the stage start (progress plus columns
                // ahead is 0 or more), and not in the final two squares of a stage that can end.
                // For example, progress -3 and two columns ahead gives -1, so the square stays
                // empty.
                if (!(currentStageGridRemaining <= 2) || worldDef.stageLengthOverride == -1)
                    if (spawnNum + chunkDiff >= 0)
                {
                    testChunk = true;
                }
                
                if (testChunk)
                {
                    WorldStage curStage = stageCaches[stageCacheIndex];
                    int patternSelIdx = -1;

                    bool patternIsOutOfOrder = false;

                    // check if we need to spawn a pattern based on another pattern that's spawned..
                    int leftSpawnedIdx = GetSpawnedChunkForSpace(gridX - 1, gridY);
                    // If the square to the left holds a pattern with a successor, that successor
                    // is used instead of a random pick, which keeps sequences contiguous along x.
                    if (leftSpawnedIdx >= 0)
                    {
                        int pattern = mChunks[leftSpawnedIdx].mPatternIdx;
                        if (pattern >= 0)
                        {
                            ChunkSpawnPattern leftPattern = Patterns()[pattern];
                            if (leftPattern.nextPatternIdx >= 0)
                            {
                                patternSelIdx = leftPattern.nextPatternIdx;
                                patternIsOutOfOrder = true;
                            }
                        }
                    }

                    int patternIndexInSourceCollection = 0;

                    if (!patternIsOutOfOrder)
                    {
                        // GetRandomPatternIndex reseeds on its own, so it sets the seed that
                        // decides the pick.
                        GameRandom.Init(GameState.Instance().GetDateSeed() + (gridX * 20) + gridY);
                        patternIndexInSourceCollection = GetRandomPatternIndex(gridX, gridY);
                        patternSelIdx = curStage.mStageSpawnPatterns[patternIndexInSourceCollection].patternIdx;
                    }


                    // On a bad index the slot stays spawned with mPatternIdx -1, so the square is
                    // left empty.
                    if (patternSelIdx < 0 || patternSelIdx >= Patterns().Count)
                    {
                        Debug.LogError("Random chosen pattern was out of range! " + newChunk.mPatternIdx);
                        return;
                    }

                    curStage = stageCaches[stageCacheIndex];

                    newChunk.mPatternIdx = patternSelIdx;
                    newChunk.spawnChunkID = globalSpawnChunkID;
                    newChunk.nextSpawnRow = 0;

                    // A sequence-only pattern chosen at random is logged with its weight from the
                    // stage cache.
                    if (Patterns()[patternSelIdx].mMinStage == -1 && !patternIsOutOfOrder)
                    {
                        // giving some decent debug info about whats up with this pattern in case it shows up
                        Debug.LogError("Error: Spawning pattern designed for sequence on its own. Pattern index: " + patternSelIdx
                            + " weight: " + stageCaches[0].mStageSpawnPatterns[patternIndexInSourceCollection].patternWeight); 
                    }

                    // If the pools are not ready yet, they are filled without yielding before any
                    // rows are built.
                    if (!curStage.IsPreSpawned())
                    {
                        Debug.LogError("SpawnChunk called before spawning finished");
                        PreSpawnBuildingsForStage(currentStage, false);
                    }

                    globalSpawnChunkID++;
                }
            }
        }
    }

    public void UpdateChunkSpawning()
    {
        // Walks the slots round-robin from nextSpawnChunkIdx, which persists across frames so no
        // slot is always served first. Full passes repeat until a pass builds no rows or the
        // per-frame object count reaches 7.
        Transform playerTrans = mPlayer.transform;

        int subNum = mChunkSubgridSubdivisions;
        float chunkSize = GridSize();

        float playerX = playerTrans.position.x;

        int numBuildingsSpawned = 0;
        int maxPerFrame = 7;
        buildingsSpawnedThisFrame = 0;
        // buildingsSpawnedThisFrame counts objects, not rows, and grows inside
        // SpawnRowFromPattern, so one large row can overshoot 7.
        while (buildingsSpawnedThisFrame < maxPerFrame)
        {
            numBuildingsSpawned = 0;
            for (int i = 0; i < NUM_CHUNKS; i++)
            {
                SpawnedChunk chunk = mChunks[nextSpawnChunkIdx];

                int spawnRow = chunk.nextSpawnRow;

                // Example: gridX 3, row 10, chunk size 640 and row width 10 give spawnX 2020. With
                // the player at x 1900, the row is 120 ahead.
                float spawnX = chunk.gridX * chunkSize + spawnRow * subGridWidth;
                float distance = spawnX - playerX;

                bool patternSelected = chunk.mPatternIdx != -1;
                bool rowsLeft = chunk.nextSpawnRow < subNum;

                // A row more than 15 units behind the player is skipped instead of built, and does
                // not count toward the pass.
                if (!patternSelected || !rowsLeft || distance > mBuildingSpawnDistance)
                {
                    // no pattern selected yet, chunk complete or out of range; we'll revisit on the next update
                }
                else if (distance < -15.0f)
                {
                    // row is too far behind the player, skip it
                    chunk.nextSpawnRow++;
                }
                else
                {
                    SpawnRow(chunk.gridX, chunk.gridY, spawnRow, stageCaches[0], nextSpawnChunkIdx);
                    chunk.nextSpawnRow++;
                    numBuildingsSpawned++;
                }

                nextSpawnChunkIdx++;
                if (nextSpawnChunkIdx == mChunks.Length)
                {
                    nextSpawnChunkIdx = 0;
                }
            }

            if (numBuildingsSpawned == 0)
            {
                break;
            }
        }

    }


    /// <summary>
    /// Taken from SystemInfo.graphicsShaderLevel in StartRound. Values of 30 and above mean shader
    /// model 3.0 or later.
    /// </summary>
    int ShaderModel = 0;
    public void SetupShadowComponent(PlaneShadow sh, Renderer mesh = null)
    {
        // On older shader levels the shadow component is disabled. Otherwise it is wired to the
        // main camera (or the left eye camera when one exists), the sun light and the shared
        // shadow plane.
        if (ShaderModel >= 30)
        {
            sh.cam = Camera.main;
            if (GameState.Instance().OculusLeftCam)
            {
                sh.cam = GameState.Instance().OculusLeftCam.GetComponent<Camera>();
            }
            sh.theLight = GameState.Instance().sunPivot.mSunLight;
            sh.plane = mShadowPlaneObj.transform;

            if (mesh)
            {
                sh.objToProjectRenderer = mesh;
            }
        }
        else
        {
            sh.enabled = false;
        }
    }

    /// <summary>
    /// Fades a new cloud from near fog color to the cloud color over one second using its own
    /// material copy, then puts back the shared cloud material and destroys the copy.
    /// </summary>
    IEnumerator BlendInCloud(GameObject cloud)
    {
        cloud.GetComponent<Renderer>().material = mCloudBlendInMat;
        float blendTime = 1.0f;
        float blendLeft = blendTime;
        Color startColor = RenderSettings.fogColor * .95f;
        cloud.GetComponent<Renderer>().material = Instantiate(cloud.GetComponent<Renderer>().material) as Material;
        Material mat = cloud.GetComponent<Renderer>().material;
        while (blendLeft > 0)
        {
            blendLeft = Mathf.Max(0, blendLeft - Time.deltaTime);
            mat.color = Color.Lerp(startColor, mCloudColor, (blendTime - blendLeft) / blendTime);
            yield return null;
        }

        if (cloud)
        {
            cloud.GetComponent<Renderer>().material = mCloudMaterial;
        }
        Destroy(mat);
    }

    byte[] GetChunkSpawnFootprint(int chunkIndex)
    {
        // Valid only for a slot whose mPatternIdx is a real pattern index.
        return Patterns()[mChunks[chunkIndex].mPatternIdx].mSpawnFootprint;
    }


    /// <summary>
    /// Keyed by powerup prefab, this holds the player's Distance() at that prefab's last spawn.
    /// ValidatePrefabSpawnChoice subtracts it for the spacing rule.
    /// </summary>
    Dictionary<GameObject, float> mPerPowerupTypeDistanceSpawned = new Dictionary<GameObject, float>();

    /// <summary>
    /// Probability that each 600-unit cloud check actually spawns a cloud. AdvanceStage sets it per
    /// stage.
    /// </summary>
    float mCloudDensity = 1.0f;
    /// <summary>
    /// Inactive clouds wait in the pool. Active clouds are kept oldest first, so only the front
    /// needs checking for recycling.
    /// </summary>
    Queue<Cloud> mCloudPool = new Queue<Cloud>(20);
    Queue<Cloud> mActiveClouds = new Queue<Cloud>(20);



    Cloud SpawnACloud()
    {
        // Uses UnityEngine.Random rather than GameRandom, so cloud creation does not move the
        // seeded game sequence.
        float cloudScale = UnityEngine.Random.Range(3.0f, 5.0f);
        GameObject prefab = mCloudPrefabs[UnityEngine.Random.Range(0, mCloudPrefabs.Length)];
        GameObject cloudObj = Instantiate(prefab, RECYCLE_LOC, prefab.transform.rotation) as GameObject;
        cloudObj.transform.localScale = new Vector3(cloudScale, cloudScale, cloudScale);
        WorldDefinition.BakeObjectScale(cloudObj);

        Cloud cloud = cloudObj.GetComponent<Cloud>();
        cloud.SetupSpawnable();

        return cloud;
    }



    // particle fx system

    void InitPowerupFX()
    {
        // Fills two pooled copies of the hit effect for each powerup type, created inactive at the
        // recycle point. A type that already has copies is skipped, so prefabs sharing a type do
        // not add more.
        int countPerType = 2;
        int numPowerupTypes = Enum.GetNames(typeof(ItemID)).Length;
        mPowerupEffectPools = new Queue<ParticleSystem>[numPowerupTypes];

        for (int i = 0; i < mPowerupPrefabs.Length; i++)
        {
            Powerup powerup = mPowerupPrefabs[i].Prefab.GetComponent<Powerup>();
            int typeIdx = (int)powerup.mType;
            if (powerup.mHitEffect != null)
            {
                if (mPowerupEffectPools[typeIdx] == null)
                {
                    mPowerupEffectPools[typeIdx] = new Queue<ParticleSystem>(countPerType);
                }

                if (mPowerupEffectPools[typeIdx].Count == 0)
                {
                    for (int j = 0; j < countPerType; j++)
                    {

                        ParticleSystem newSys = (Instantiate(powerup.mHitEffect.gameObject, RECYCLE_LOC, powerup.mHitEffect.gameObject.transform.rotation) as GameObject).GetComponent<ParticleSystem>();
                        newSys.gameObject.SetActive(false);
                        if (newSys)
                        {
                            mPowerupEffectPools[typeIdx].Enqueue(newSys);
                        }
                        else
                        {
                            Debug.LogError("Couldn't spawn powerup effect : " + powerup.name);
                        }
                    }
                }
            }
        }
    }

    void DestroyPowerupFXPools()
    {
        for (int type = 0; type < mPowerupEffectPools.Length; type++)
        {
            // Destroys the pooled effect objects; the queue array itself is kept.
            while (mPowerupEffectPools[type] != null && mPowerupEffectPools[type].Count > 0)
            {
                Destroy(mPowerupEffectPools[type].Dequeue().gameObject);
            }
            if (mPowerupEffectPools[type] != null)
            {
                mPowerupEffectPools[type].Clear();
            }
        }
    }

    public ParticleSystem GetPowerupFX(Powerup.PowerupType type, GameObject owningObj)
    {
        int typeIndex = (int)type;

        // The type must have a hit-effect queue. The effect is moved to the back of the queue and
        // named after the owner's instance id, so with two per type a third request takes over the
        // first one.
        ParticleSystem curSys = mPowerupEffectPools[typeIndex].Dequeue();

        if (!curSys)
        {
            Debug.LogError("GetPowerupFX Returned null object!");
            return null;
        }

        mPowerupEffectPools[typeIndex].Enqueue(curSys);
        curSys.gameObject.name = owningObj.GetInstanceID().ToString();
        curSys.gameObject.SetActive(true);

        return curSys;
    }

    // disables the fx after some time, unless another owner has taken it over
    IEnumerator RecyclePowerupFX_Internal(GameObject ownerObj, ParticleSystem p, Powerup.PowerupType type)
    {
        // Waits 0.75 s, then disables the effect only if its name still matches this owner. If
        // another owner has taken the effect over in the meantime, it stays on.
        yield return powerupRecycleLifetime;

        if (p.gameObject.name == ownerObj.GetInstanceID().ToString())
        {
            p.gameObject.name = "UnusedPowerupFX";
            p.gameObject.SetActive(false);
        }
    }
    public void RecyclePowerupFX(GameObject ownerObj, ParticleSystem p, Powerup.PowerupType type)
    {
        // time based recycle
        StartCoroutine(RecyclePowerupFX_Internal(ownerObj, p, type));
    }

    /// <summary>
    /// One cached wait object is reused for every effect recycle, instead of allocating a new one
    /// each time.
    /// </summary>
    WaitForSeconds powerupRecycleLifetime = new WaitForSeconds(0.75f);

    Cloud GetCloud()
    {
        // Pooled clouds are reused first. A new cloud is created only when the pool is empty.
        if (mCloudPool.Count > 0)
        {
            Cloud reuseCloud = mCloudPool.Dequeue();
            EnableSpawnableObject(reuseCloud, true);
            return reuseCloud;
        }

        // This should not get hit normally since we're initializing a set amount of clouds at
        // the start of the round
        if (Debug.isDebugBuild)
        {
            Debug.Log("Warning: spawning cloud during play");
        }

        return SpawnACloud();
    }

    void RecycleCloud(Cloud cloud)
    {
        // The cloud is disabled before it goes back in the pool, so pooled clouds never render.
        EnableSpawnableObject(cloud, false);
        mCloudPool.Enqueue(cloud);
    }

    void RecycleAllClouds()
    {
        while (mActiveClouds.Count > 0)
        {
            RecycleCloud(mActiveClouds.Dequeue());
        }
    }

    void InitClouds()
    {
        if (worldDef.spawnClouds || worldDef.alwaysSpawnClouds)
        {
            // Builds 32 inactive clouds up front, but only if the world can spawn clouds.
            int cloudCount = 32;
            for (int i = 0; i < cloudCount; i++)
            {
                RecycleCloud(SpawnACloud());
            }
        }
    }

    void UpdateClouds()
    {
        // While paused nothing changes, so the distance counter cannot trigger a spawn.
        if (Time.deltaTime <= 0)
        {
            return;
        }

        float MinDistanceBetweenClouds = 600.0f;
        float rotationPct = GameState.Instance().GetRotationPct();
        // Once more than 600 units have passed, the counter resets if the rotation percentage is
        // below 0.6 or clouds are forced, and a roll against the density decides whether a cloud
        // actually spawns.
        if (DistanceSinceCloudSpawn > MinDistanceBetweenClouds && mSpawnCloudsThisRound)
        {
            if (rotationPct < .6 || GameState.Instance().worldDef.alwaysSpawnClouds)
            {
                DistanceSinceCloudSpawn = 0;

                if (GameRandom.Range(0.0f, 1.0f) < mCloudDensity)
                {
                    float cloudHeight = GameRandom.Range(250, 1000);
                    GameRandom.Range(3.0f, 5.0f);

                    //spawns cloud ahead of the player, offscreen
                    float cloudX = mPlayer.transform.position.x + 16000f;
                    // Clouds appear 16000 units ahead of the player, up to 16000 units to either
                    // side, at heights of 250 to 1000.
                    float cloudZ = mPlayer.transform.position.z + GameRandom.Range(-16000, 16000);

                    Vector3 spawnPosition = new Vector3(cloudX, cloudHeight, cloudZ);

                    Cloud cloud = GetCloud();
                    cloud.transform.position = spawnPosition;
                    mActiveClouds.Enqueue(cloud);
                    PlaneShadow shadowComponent = cloud.gameObject.GetComponent<PlaneShadow>();
                    if (shadowComponent && shadowComponent.enabled)
                    {
                        SetupShadowComponent(shadowComponent, null);
                    }

                    StartCoroutine(BlendInCloud(cloud.gameObject));

                    // After each spawn, at most one cloud is recycled: the oldest, and only if the
                    // player has passed it in x.
                    Cloud oldestCloud = mActiveClouds.Peek();
                    if (oldestCloud.myTransform.position.x < mPlayer.transform.position.x)
                    {
                        mActiveClouds.Dequeue();
                        RecycleCloud(oldestCloud);
                    }
                }
            }
        }
    }

    SpawnObjectScriptBase SpawnNewBuilding(int classIdx, Vector3 position, Quaternion rotation)
    {
        SpawnObjectInfo info = worldDef.ObjectDefinitions[classIdx];
        GameObject prefab = info.prefab;
        if (prefab)
        {
            GameObject go = Instantiate(prefab, position, rotation) as GameObject;
            // Fresh objects are tagged, named after their definition id and set active. The caller
            // decides whether they go straight into a pool.
            go.tag = TAG_BUILDINGS;

            go.name = info.id;

            go.SetActive(true);

            SpawnObjectScriptBase spawnedObj = go.GetComponent<SpawnObjectScriptBase>();
            if (Debug.isDebugBuild && spawnedObj == null)
            {
                Debug.LogError("No SpawnObjectScriptBase component on: " + info.id);
            }

            spawnedObj.recycled = false;
            return spawnedObj;
        }
        else
        {
            Debug.LogError("SpawnNewBuilding with class index " + classIdx + " and id " + worldDef.ObjectDefinitions[classIdx].id + " failed because object definition had no prefab! Something's probably wrong with the object definition itself..");
            return null;
        }
    }

    public SpawnObjectInfo GetSpawnableDefFromObj(GameObject obj)
    {
        // First looks for a SpawnObjectScriptBase with a class index on the object itself. Failing
        // that, it parses the root's name as an integer class index. It returns null when neither
        // works.
        Transform testTransform = obj.transform;
        while (testTransform.parent != null)
        {
            testTransform = testTransform.parent;
        }

        SpawnObjectScriptBase potentialSpawnObject = obj.GetComponent<SpawnObjectScriptBase>();

        if (potentialSpawnObject && potentialSpawnObject.classIdx != -1)
        {
            return worldDef.ObjectDefinitions[potentialSpawnObject.classIdx];
        }

        int index = -1;
        if (Int32.TryParse(testTransform.gameObject.name, out index) && index >= 0 && index < worldDef.ObjectDefinitions.Count)
        {
            return worldDef.ObjectDefinitions[index];
        }

        return null;
    }

    public void RegisterSpawnEventForObjectDef(string objectID)
    {
        // A missing id reads as 0 and is then stored, so the first registration records 1.
        int count = 0;
        spawnedCountsByObjectID.TryGetValue(objectID, out count);
        count++;
        spawnedCountsByObjectID[objectID] = count;
    }

    public void RegisterUnspawnEventForObjectDef(string objectID)
    {
        // A missing id reads as 0 and is stored after the decrement.
        int count = 0;
        spawnedCountsByObjectID.TryGetValue(objectID, out count);
        count--;
        spawnedCountsByObjectID[objectID] = count;
    }

    public int GetSpawnCountForObjectDef(string objectID)
    {
        int count = 0;
        spawnedCountsByObjectID.TryGetValue(objectID, out count);
        return count;
    }

    public void RecycleBuildingIntoBucket(SpawnObjectScriptBase building, int classIdx, bool notifyRecycle, bool deferDisable = false)
    {
        // A null or already destroyed object is ignored.
        if (building == null)
        {
            // before cleanup, not spawned yet
            return;
        }

        if (classIdx < 0 || classIdx >= mBuildingPoolBuckets.Length)
        {
            Debug.LogWarning("Couldn't recycle bulding because class index was out of range: " + building.name + ". index: " + classIdx);
            return;
        }

        // Lowers the live count for this object's spawn event and clears the id, so recycling the
        // same object twice does not lower the count twice.
        if (!string.IsNullOrEmpty(building.GE_SpawnID))
        {
            RegisterUnspawnEventForObjectDef(building.GE_SpawnID);
            building.GE_SpawnID = null;
        }

        // Marked recycled before the disable, so a deferred disable in ProcessDisableStack still
        // sees the flag.
        building.recycled = true;
        
        GameObject go = building.gameObject;
        if (notifyRecycle)
        {
            building.BroadcastRecycledIntoPool();
        }

        if (go != null)
        {
            building.noEarlyCull = false;
            building.spawnedChunkIdx = -1;
            // With deferDisable set, the object goes into the pool still active and is turned off
            // later; GetBuildingFromBucket clears recycled if the object is taken out again before
            // that.
            if (deferDisable)
            {
                AddToDisableStack(building);
            }
            else
            {
                EnableSpawnableObject(building, false);
            }

            if (building.myTransform.parent != null)
            {
                // Detaches the object from any parent so it sits at the scene root while pooled.
                building.myTransform.parent = null;
            }

            building.recycleSelfWhenParentRecycled = false;

            mBuildingPoolBuckets[classIdx].mPool.Push(building);
        }
    }

    public bool CheckEarlyRecycle(SpawnObjectScriptBase b)
    {
        return false;
    }

    public static void EnableSpawnableObject(SpawnObjectScriptBase obj, bool active)
    {
        obj.SetSpawnableActive(active);
    }

    public static void EnableSpawnObject_Rendering(SpawnObjectScriptBase obj, bool active)
    {
        obj.SetSpawnableActive_Renderers(true);
        obj.gameObject.SetActive(active);
    }

    public static void EnableSpawnObject_Collision(SpawnObjectScriptBase obj, bool active)
    {
        obj.SetSpawnableActive_Collision(true);
    }


    public SpawnObjectScriptBase GetBuildingFromBucket(int classIdx, Vector3 spawnPosition, Quaternion spawnRotation, bool executeSpawnEvents = true)
    {
        // Returns null for a class index at or beyond the bucket count.
        if (mBuildingPoolBuckets.Length <= classIdx)
        {
            Debug.LogError("Erorr, couldn't find building class: " + classIdx);
            return null;
        }

        SpawnObjectScriptBase returnBuilding = null;
        BuildingPool Pool = mBuildingPoolBuckets[classIdx];

        // Destroyed objects left in the bucket compare as null in Unity and are discarded here.
        while (Pool.mPool.Count > 0 && Pool.mPool.Peek() == null)
        {
            Debug.LogWarning("mBuildingPoolBuckets had null entry for: " + worldDef.ObjectDefinitions[classIdx].id);
            Pool.mPool.Pop();
        }

        if (Pool.mPool.Count == 0)
        {
            if (Debug.isDebugBuild && Application.isEditor)
            {
                Debug.LogWarning("Spawning building during gameplay for empty bucket: " + worldDef.ObjectDefinitions[classIdx].id);
            }

            // An empty bucket falls back to creating a new object, which is logged only in the
            // editor.
            returnBuilding = SpawnNewBuilding(classIdx, spawnPosition, spawnRotation);
        }
        else
        {
            returnBuilding = Pool.mPool.Pop();
            Transform T = returnBuilding.transform;
            T.position = spawnPosition;
            T.rotation = spawnRotation;
            // A reused object is moved into place and then reset from its definition.
            worldDef.ResetSpawnObject(returnBuilding, worldDef.ObjectDefinitions[classIdx]);
        }

        if (returnBuilding)
        {
            SpawnObjectInfo info = worldDef.ObjectDefinitions[classIdx];
            returnBuilding.gameObject.tag = TAG_BUILDINGS;

            returnBuilding.gameObject.layer = info.prefab.layer;

            returnBuilding.recycled = false;
            Collider coll;
            Rigidbody rigidbody;

            // Adds a kinematic Rigidbody only when collision is enabled, a Collider is present and
            // no Rigidbody exists.
            if (!info.noCollision &&
                (coll = returnBuilding.gameObject.GetComponent<Collider>()) &&
                !(rigidbody = returnBuilding.GetComponent<Rigidbody>()))
            {
                Debug.LogWarning("Adding RigidBody to object at runtime!");
                rigidbody = returnBuilding.gameObject.AddComponent<Rigidbody>();
                rigidbody.isKinematic = true;
            }

            EnableSpawnableObject(returnBuilding, true);

            // Spawn events run only for dynamic definitions, and only when the caller asks for
            // them.
            if (info.isDynamic)
            {
                if (executeSpawnEvents)
                {
                    returnBuilding.OnSpawnedInWorld();
                    GameEventStateManager.Instance().ExecuteEventsForSpawnObject(returnBuilding, worldDef.ObjectDefinitions[classIdx], 0f);
                }
            }
        }

        if (Debug.isDebugBuild && Application.isEditor)
        {
            if (returnBuilding.myTransform.parent != null)
            {
                Debug.LogWarning("Building in recycle pool had a parent! Object: " + worldDef.ObjectDefinitions[classIdx].id + " parent: " + returnBuilding.myTransform.parent.gameObject.name);
            }
            if (!returnBuilding.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("GetBuildingBucket returning object that's disabled in hierarchy! " + worldDef.ObjectDefinitions[classIdx].id + " active self: " + returnBuilding.gameObject.activeSelf);
            }
        }

        return returnBuilding;
    }

    public void SetSpawnPattern(ChunkSpawnPattern p, int index)
    {
        Patterns()[index] = p;
    }

    public void SetSpawnPatternCollection(SpawnPatternCollection collection)
    {
        worldDef.patterns = collection;
    }

    public SpawnPatternCollection GetSpawnPatternCollection()
    {
        return worldDef.patterns;
    }

    public List<ChunkSpawnPattern> Patterns()
    {
        return worldDef.patterns.mPatterns;
    }

    public ChunkSpawnPattern GetSpawnPattern(int index)
    {
        return Patterns()[index];
    }

    IEnumerator PreSpawnBuildingBuckets(bool delayed, int forStage, List<PatternSelection> toCache)
    {
        if (delayed)
        {
            yield return null;
        }
        WorldStage stage = stageCaches[stageCacheIndex];

        // Sizes each class pool as the largest per-chunk count of that class in any chosen
        // pattern, times NUM_CHUNKS, plus 20 for classes named by spawn events. For example,
        // counts of 3 and 5 give 5 * 12 = 60, or 80 with events.
        int numClasses = worldDef.ObjectDefinitions.Count;
        int[] maxClassCounts = new int[numClasses];

        List<ChunkSpawnPattern> sourcePatterns = Patterns();
        for (int i = 0; i < toCache.Count; i++)
        {
            PatternSelection select = toCache[i];
            ChunkSpawnPattern thisPattern = sourcePatterns[select.patternIdx];
            if (thisPattern == null)
            {
                Debug.LogError("pattern choice was null at index " + select.patternIdx);
                continue;
            }

            if (thisPattern.mClassCounts == null)
            {
                Debug.LogError("pattern class counts choice was null at index " + select.patternIdx);
                continue;
            }
            for (int j = 0; j < thisPattern.mClassCounts.Length; j++)
            {
                // maxClassCounts is sized by the number of object definitions, so a pattern's
                // class counts must not be longer than that.
                if (thisPattern.mClassCounts[j] > maxClassCounts[j])
                {
                    maxClassCounts[j] = thisPattern.mClassCounts[j];
                }
            }
        }

        int numBuildingsSpawned = 0;
        float spawnedComplexity = 0;

        for (int c = 0; c < numClasses; c++)
        {
            int extraSpawnAmount = extraSpawnAmounts.ContainsKey(c) ? 20 : 0;
            int numToSpawn = (maxClassCounts[c] * NUM_CHUNKS) + extraSpawnAmount;

            BuildingPool pool = mBuildingPoolBuckets[c];

            int classSpawnFailures = 0;
            // Pools are only topped up, never trimmed, so a stage needing fewer objects keeps the
            // surplus.
            while (pool.mPool.Count < numToSpawn)
            {
                // Pre-spawned objects are spread 300 units apart in y, and each class 1000 units
                // apart in z, so they do not overlap at the recycle point.
                Vector3 Pos = RECYCLE_LOC + new Vector3(0, pool.mPool.Count * 300, c * 1000);
                SpawnObjectScriptBase spawnedBuilding = SpawnNewBuilding(c, Pos, Quaternion.identity);
                if (!spawnedBuilding)
                {
                    Debug.LogError("Error: Couldn't spawn a building for class index " + c);
                    // Stops the whole coroutine after more failed creations than the class target,
                    // and the stage is then never marked pre-spawned.
                    if (++classSpawnFailures > numToSpawn)
                    {
                        yield break;
                    }
                }
                else
                {
                    if (worldDef.ObjectDefinitions[c].complexity != spawnedBuilding.complexity)
                    {
                        Debug.Log("Discrepancy in object complexity. Object def: " + worldDef.ObjectDefinitions[c].complexity + ". building: " + spawnedBuilding.complexity +
                             "name: " + spawnedBuilding.name, spawnedBuilding.gameObject);
                    }
                    spawnedComplexity += worldDef.ObjectDefinitions[c].complexity;
                    RecycleBuildingIntoBucket(spawnedBuilding, c, false, false);
                    numBuildingsSpawned++;

                    // In delayed mode, the coroutine yields each time the summed complexity
                    // reaches 3, spreading the object creation over frames.
                    if (delayed && spawnedComplexity >= 3f)
                    {
                        spawnedComplexity = 0;
                        yield return null;
                    }
                }
            }
        }

        // A negative stage index fills the pools without marking the stage cache as ready.
        if (forStage > -1)
        {
            stage.bPreSpawned = true;
        }

        yield return null;
    }


    int nextSpawnChunkIdx = 0;
    int buildingsSpawnedThisFrame = 0;
    public void SpawnRowFromPattern(int gridX, int gridY, int row, WorldStage stage, int chunkIndex)
    {
        int numSlices = mChunkSubgridSubdivisions;
        int indexOffset = numSlices * row;
        // Objects are listed in grid index order; the first one at or past this bound ends the row.
        int endIndex = indexOffset + (numSlices);

        // Row r covers subgrid indices 64r to 64r+63; for example, row 3 covers 192 to 255, so
        // endIndex is 256.
        int chosenPatternIndex = mChunks[chunkIndex].mPatternIdx;
        if (chosenPatternIndex < 0 || chosenPatternIndex >= Patterns().Count)
        {
            Debug.LogError("Chosen pattern index was out of range. index: " + chosenPatternIndex);
            return;
        }
        ChunkSpawnPattern chosenPattern = Patterns()[chosenPatternIndex];

        int idxToCheck = SpawnPatternUtils.FindRowStartIdx(chosenPattern, row);

        // A negative start index means the pattern has nothing in this row.
        if (idxToCheck < 0)
        {
            return;
        }

        Vector3 chunkGridProgressPos = new Vector3(GridSize() * gridX, 0, GridSize() * gridY);

        while (idxToCheck < chosenPattern.spawnObjects.Count)
        {
            int patternClassIdx = chosenPattern.spawnObjects[idxToCheck].classIdx;
            int patternGridIdx = chosenPattern.spawnObjects[idxToCheck].gridIdx;
            bool selfDisabled = chosenPattern.spawnObjects[idxToCheck].disabled;

            if (patternGridIdx >= endIndex)
            {
                break;      // we're outside of the row, so stop checking!
            }
            else if (patternClassIdx < 0 || patternClassIdx >= worldDef.ObjectDefinitions.Count || selfDisabled)
            {
                idxToCheck++;
                continue;   // invalid object, onto next... should just be some disabled ones
            }
            else
            {
                SpawnObjectInfo info = worldDef.ObjectDefinitions[patternClassIdx];
                // The object's world position comes from its subgrid index and the chunk's corner,
                // plus the definition's offset.
                Vector3 startPosition = WorldEditor.GetWorldPosition(patternGridIdx, chunkGridProgressPos) + info.offset.ToVector();
                Quaternion rotation = Quaternion.Euler(info.rotation.ToVector());
                SpawnObjectScriptBase newBuilding = GetBuildingFromBucket(patternClassIdx, startPosition, rotation, true);
                if (!newBuilding)
                {
                    Debug.LogError("Error: couldn't get building from bucket. Object ID: " + info.id);
                    // On failure the rest of the row is left unbuilt, and nextSpawnRow still moves
                    // on.
                    return;
                }
                buildingsSpawnedThisFrame++;

                newBuilding.spawnedChunkIdx = chunkIndex;

                // The object is recorded in the slot's list and tagged with the slot index, which
                // CleanupChunks later checks.
                mChunks[chunkIndex].activeBuildings.mPool.Push(newBuilding);
            }

            idxToCheck++;
        }
    }

    public bool ObjectIsInPool(SpawnObjectScriptBase obj)
    {
        // Searches every bucket in turn, so the cost grows with the total pooled count.
        foreach (BuildingPool pool in mBuildingPoolBuckets)
        {
            if (pool.mPool.Contains(obj))
            {
                return true;
            }
        }
        return false;
    }



    public static int irrelevantMovingObjs = 0;

    public GameObject[] mCloudPrefabs;
    public Material mCloudBlendInMat;
    public Material mCloudMaterial;
    Color mCloudColor;
    bool mSpawnCloudsThisRound = false;
    float DistanceSinceCloudSpawn = 0.0f;

    public GameObject mWhooshSoundPrefabObj;

    public static float powerupScale = 1;
    public static float CalculatePowerupScale()
    {
        float result = 1;
        GameState state = GameState.Instance();

        // Magnet is checked first and gives 2. Otherwise Magnet2 gives 4, and no magnet ability
        // gives 1.
        if (state.mStatsLogic.IsAbilityActive(state.mStats, ItemID.Ability_Magnet))
        {
            result = 2;
        }
        else if (state.mStatsLogic.IsAbilityActive(state.mStats, ItemID.Ability_Magnet2))
        {
            result = 4;
        }
        powerupScale = result;
        return powerupScale;
    }

    public void NotifyAbilitiesChanged()
    {
        // Flags the player for a rebuild at the next StartRound on the same world.
        playerShipChanged = true;

        GameState state = GameState.Instance();

        if (state.spawnManager)
        {
            float origPowerupScale = powerupScale;
            // Spawned powerups reset their radius only if the magnet scale actually changed.
            if (CalculatePowerupScale() != origPowerupScale)
            {
                List<Powerup> spawnedPowerups = Powerup.allSpawnedPowerups;
                Debug.Log("Magnet Ability changed, updating " + spawnedPowerups.Count + " powerups");
                for (int i = 0; i < spawnedPowerups.Count; i++)
                {
                    if (spawnedPowerups[i])
                    {
                        spawnedPowerups[i].ResetRadius(state);
                    }
                }
            }
        }
    }

    public Material mDebugMaterial;
    public Material mDebugMaterial2;

    double teleportedDistanceTotal;

    List<GameObject> teleportListHelper = new List<GameObject>(100);
    void TeleportEverythingToOrigin()
    {
        // Shifts the player, sun, ground, horizon, active root-level round objects, score texts
        // and active clouds back by whole squares in x. For example, player x 6200 with grid 600
        // gives a gridX of 10 (truncated) and an offset of -6000.
        GameState state = GameState.Instance();

        teleportListHelper.Clear();
        teleportListHelper.Add(mPlayer.gameObject);
        teleportListHelper.Add(state.sunPivot.gameObject);
        teleportListHelper.Add(state.mGroundObject);
        teleportListHelper.Add(state.mHorizonRoot);

        for (int i = 0; i < mRoundCleanupObjects.Count; i++)
        {
            GameObject obj = mRoundCleanupObjects[i];
            if (obj != null)
            {
                Transform trans = obj.transform;
                if (trans.parent != null)
                {
                    continue;
                }
                if (!obj.activeInHierarchy)
                {
                    continue;
                }
                if (teleportListHelper.Contains(obj))
                {
                    continue;
                }

                teleportListHelper.Add(obj);
            }
        }
        for (int i = 0; i < skyScoreData.Count; i++)
        {
            if (skyScoreData[i] != null)
            {
                teleportListHelper.Add(skyScoreData[i].gameObject);
            }
        }

        int cloudCount = mActiveClouds.Count;
        // Each cloud is dequeued and re-enqueued, so after a full pass the queue keeps its
        // oldest-first order.
        for (int i = 0; i < cloudCount; i++)
        {
            Cloud cl = mActiveClouds.Dequeue();
            teleportListHelper.Add(cl.gameObject);
            mActiveClouds.Enqueue(cl);
        }

        int gridX = (int)(mPlayer.transform.position.x / GridSize());

        float offset = -gridX * GridSize();

        if (Debug.isDebugBuild)
        {
            Debug.Log("Teleporting " + teleportListHelper.Count + " objects to origin..");
        }

        for (int i = 0; i < teleportListHelper.Count; i++)
        {
            Transform trans = teleportListHelper[i].transform;

            trans.Translate(offset, 0, 0, Space.World);
        }
        // Total distance removed by teleports.
        teleportedDistanceTotal += -offset;


        // The stored player square moves by the same number of squares, so the next
        // UpdatePlayerSquare does not see this as a move.
        mPlayerGridX -= gridX;

        Powerup_RandomSpawner.PlayerTeleportedToOrigin(offset);
        UserWorldPortal.PlayerTeleported(offset);
    }

    public void NotifyCollectibleGrabbed()
    {
        if (m_AIShip)
        {
            // A delay of -1 blocks further ship spawns in this region until AdvanceStage sets a
            // new delay.
            m_AIShip.FlyAway();
            m_CurrentRegionAIShipSpawnDelay = -1.0f;
        }
    }

    public void NotifyShipFlyAway()
    {
        m_AIShip = null;
    }

    private void UpdateAIShipSpawn()
    {
        if (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
        {
            return;
        }

        // A ship spawns only while playing, above player level 2, with no ship present, once the
        // region delay has passed, and only if a delay is set.
        if (player.Stats().Level > 2 && m_AIShip == null && m_CurrentRegionAIShipSpawnDelay > 0.0f && m_CurrentRegionTimeElapsed > m_CurrentRegionAIShipSpawnDelay)
        {
            int collectiblesToday = player.GetCollectibleCountForToday();

            int levelRequiredForShip = collectiblesToday;

            // The collectible count today sets both the stage required and the slot used. For
            // example, 2 collected needs stage 2 or later, and slot 2 must not have spawned yet
            // this round.
            if (CurrentStage() >= levelRequiredForShip && collectiblesToday < DailyCollectibles.NUM_COLLECTIBLES && player.roundStats.spawnedCollectibles[collectiblesToday] == false)
            {
                m_AIShip = SpawnAIShip(collectiblesToday);
                // Marks the slot so no second ship spawns for it in the same round.
                player.roundStats.spawnedCollectibles[collectiblesToday] = true;
            }
        }
    }

    void OnDestroy()
    {
        // Clears MovementManager's state when this manager is destroyed.
        MovementManager.Cleanup();
    }

    /// <summary>
    /// Seconds into the region before the AI ship may spawn; 0 or below blocks spawning.
    /// </summary>
    float m_CurrentRegionAIShipSpawnDelay = 0.0f;
    AIShip m_AIShip = null;
    float m_CurrentRegionTimeElapsed = 0.0f;

    WorldStage[] stageCaches;
    int stageCacheIndex = 0;

    GameObject mShadowPlaneObj;
    private Player mPlayer;

    private WaitForSeconds waitHalfSecond = new WaitForSeconds(.5f);
}
