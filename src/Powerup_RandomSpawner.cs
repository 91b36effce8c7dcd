/*
 * Chooses which powerup appears at a spawner's position and manages the pooled powerup objects
 * shared by all spawners. ResetRound must run before any spawner fires. It sets the shared spawn
 * manager, fills each prefab's queue to ten inactive instances, creates the candidate list and
 * finds the boost prefab. When OnSpawnedInWorld runs during play, GetRandomPowerup seeds the
 * random source from the date and the spawner's position. It then filters prefabs through
 * ValidatePrefabSpawnChoice and makes a weighted pick. The result is taken from a queue and
 * parented to the spawner. RecyclePowerup puts objects back in the queue; the per-type distance
 * records are static and are shifted by PlayerTeleportedToOrigin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Powerup_RandomSpawner : SpawnObjectScriptBase
{
	[System.NonSerialized]
	public GameObject spawnedPowerup;
	[System.NonSerialized]
	private int spawnedPrefabIndex;
	static private WorldSpawnManager spawnManager;

	/// <summary>
	/// Position far from play where pre-made pool instances are created.
	/// </summary>
	static private Vector3 RECYCLE_LOC = new Vector3(-10000, 0, -10000);
	
	/// <summary>
	/// The x position where each type last appeared, indexed by (int)mType; 0 means that type has
	/// not been recorded since ResetRound.
	/// </summary>
	static float[] mPerPowerupTypeDistanceSpawned = new float[(int)Powerup.PowerupType.PT_PowerupTypeCount];
	/// <summary>
	/// A Time.time value; while it is 0, the region-warp cooldown check is skipped.
	/// </summary>
	public static float lastTimeUsedRegionWarp = 0.0f;

	/// <summary>
	/// Created on the first ResetRound, with one queue per entry of mPowerupPrefabs at that time;
	/// later rounds reuse the same array.
	/// </summary>
	static private Queue<GameObject>[] mPowerupPools; //one per powerup prefab type
	
	static List<int> validPowerupIndices;

	/// <summary>
	/// Looked up once and cached across rounds; it stays -1 if no prefab is a boost.
	/// </summary>
	static int boostPowerupIdx = -1;

	/// <summary>
	/// Counters for the current region: the spawn count within it and a draw made in ChangedRegion.
	/// </summary>
	static int m_RegionCollectibleSpawnIndex = 0;
	static int m_RegionCurrentSpawnIndex = 0;

	static private int m_CurrentRegion = 0;

	static private int COLLECTIBLE_REGION_START = 0;
	static private int COLLECTIBLE_REGION_END = 2;

	public override bool IsDynamic()
	{
		return true;
	}

	public static void ChangedRegion(int newRegion)
	{
		m_CurrentRegion = newRegion;
		m_RegionCurrentSpawnIndex = 0;
		// Seeding with the date seed plus the region number makes the region's draw the same for
		// everyone on the same day.
		GameRandom.Init(GameState.Instance().GetDateSeed() + newRegion);

		m_RegionCollectibleSpawnIndex = GameRandom.Range(5, 20);
	}

	/// <summary>
	/// Must run before any spawner spawns, because GetRandomPowerup uses spawnManager, the pools
	/// and validPowerupIndices, all of which are set up here.
	/// </summary>
	public static void ResetRound(WorldSpawnManager sm)
	{
		m_CurrentRegion = 0;
		m_RegionCollectibleSpawnIndex = 0;
		m_RegionCurrentSpawnIndex = 0;

		spawnManager = sm;
		for (int i = 0; i < mPerPowerupTypeDistanceSpawned.Length; i++)
		{
			mPerPowerupTypeDistanceSpawned[i] = 0.0f;
		}

		PowerupPrefabInfo[] powerupPrefabs = spawnManager.mPowerupPrefabs;
		
		Powerup.spawnManager = sm;
		if (mPowerupPools == null)
		{
			mPowerupPools = new Queue<GameObject>[powerupPrefabs.Length];
		}
		for (int i = 0; i < mPowerupPools.Length; i++)
		{
			// Queues are only topped up, never emptied, so objects pooled in earlier rounds are
			// kept; a queue holding 7 gets 3 more.
			int targetSize = 10; //Powerup Pool Size
			if (mPowerupPools[i] == null)
			{
				mPowerupPools[i] = new Queue<GameObject>(targetSize);
			}
			Queue<GameObject> powPool = mPowerupPools[i];
			while (powPool.Count < targetSize)
			{
				// Pre-made copies go through full setup and are then deactivated before being
				// queued.
				GameObject spawnedPow = SpawnPowerup(spawnManager.mPowerupPrefabs[i].Prefab, RECYCLE_LOC);
				spawnedPow.SetActive(false);
				powPool.Enqueue(spawnedPow);
			}
		}
		validPowerupIndices = new List<int>(powerupPrefabs.Length);

		if (boostPowerupIdx == -1)
		{
			for (int i = 0; i < powerupPrefabs.Length; i++)
			{
				// Reads mType straight from each prefab, so every prefab is expected to carry a
				// Powerup component.
				if (powerupPrefabs[i].Prefab.GetComponent<Powerup>().mType == Powerup.PowerupType.PT_Boost)
				{
					boostPowerupIdx = i;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Destroys the queued objects but keeps the queues and the array, so the next ResetRound
	/// refills them. It needs a ResetRound to have run first.
	/// </summary>
	public static void DestroyPools()
	{
		for (int i = 0; i < mPowerupPools.Length; i++)
		{
			Queue<GameObject> powPool = mPowerupPools[i];
			while (powPool.Count > 0)
			{
				Destroy(powPool.Dequeue());
			}
		}		
	}
	

	public override void RecycledIntoPool()
	{
		base.RecycledIntoPool();
		// The ownership check stops the return when the powerup was already picked up:
		// RecyclePowerup cleared its owner when it went back to the queue.
		if (this.spawnedPowerup && this.spawnedPowerup.GetComponent<Powerup>().mySpawner == this)
		{
			RecyclePowerup(this.spawnedPrefabIndex, this.spawnedPowerup);
		}
	}

	/// <summary>
	/// A reused object gets its position, an identity rotation and activation. A new instance is
	/// made only when the queue is empty, and it joins the queue later on recycle, so pools can
	/// grow past ten.
	/// </summary>
	private GameObject GetPowerup(int prefabIndex, Vector3 position)
	{
		GameObject retPow = null;
		if (mPowerupPools[prefabIndex].Count > 0)
		{
			retPow = mPowerupPools[prefabIndex].Dequeue();
			Powerup powCom = retPow.GetComponent<Powerup>();
			powCom.myTransform.position = position;
			powCom.myTransform.rotation = Quaternion.identity;
			retPow.SetActive(true);
		}
		else
		{
				retPow = SpawnPowerup(spawnManager.mPowerupPrefabs[prefabIndex].Prefab, position);
		}
		return retPow;
	}
	
	private bool ShouldSpawnCollectible(int regionIndex, int powerupSpawnIndex)
	{
		return false;
	}
	
	/// <summary>
	/// Picks the collectible prefab by region, offset by COLLECTIBLE_REGION_START, and places it 30
	/// units higher. The out value is a powerup type number, not a pool index: region 2 gives the
	/// value of PT_DailyCollectible3.
	/// </summary>
	private static GameObject SpawnCollectible(int regionIdx, Vector3 position, out int prefabIndex)
	{
		GameObject powerupPrefab = spawnManager.m_DailyCollectiblePrefabs[regionIdx - COLLECTIBLE_REGION_START];
		prefabIndex = (int)Powerup.PowerupType.PT_DailyCollectible1 + regionIdx;
		
		Debug.Log("prefab index:" + prefabIndex);
		return (GameObject)Instantiate(powerupPrefab, position + new Vector3(0, 30, 0), Quaternion.identity);
	}
	
	private static GameObject SpawnPowerup(GameObject prefab, Vector3 position)
	{
		GameObject powObj = (GameObject)Instantiate(prefab, position, Quaternion.identity);
		Powerup newPowerup = powObj.GetComponent<Powerup>();
		// SetupSpawnable runs before SetupTemplate_WorldLoaded, which sets the collider radius.
		powObj.GetComponent<Powerup>().SetupSpawnable();
		newPowerup.SetupTemplate_WorldLoaded();
		
		if (Debug.isDebugBuild)
		{
			newPowerup.gameObject.name += "_Spawned";
		}

		return powObj;
	}
	
	/// <summary>
	/// prefabIndex must name an existing queue, since the object is enqueued there directly.
	/// </summary>
	public static void RecyclePowerup(int prefabIndex, GameObject powerup)
	{
		Powerup pu = powerup.GetComponent<Powerup>();
		//Only recycle normal ones for now
		if ((int)pu.mType >= (int)Powerup.PowerupType.PT_DailyCollectible1 &&
			(int)pu.mType <= (int)Powerup.PowerupType.PT_DailyCollectible3)
		{
			Destroy(powerup);
			return;
		}
		// Stopping coroutines ends a LerpToPlayer that is still running on the pickup.
		pu.StopAllCoroutines();
		pu.SetSpawnableActive(false);
		pu.SetOwnerSpawner(null, -1);
		powerup.gameObject.tag = WorldSpawnManager.TAG_RECYCLED_POWERUP;
		// Unparenting keeps the pooled object from moving with, or being recycled along with, its
		// former spawner.
		pu.myTransform.parent = null;
		
		mPowerupPools[prefabIndex].Enqueue(powerup);
	}

	public override void OnSpawnedInWorld()
	{

		if (!Application.isPlaying) { return; }

		if (!spawnManager) { return ; }

		WorldDefinition worldDef = GameState.Instance().worldDef;
		if (worldDef == null  ||  !worldDef.fullyLoaded) { return; }

		if (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
		{
			return;
		}

		// Falls back to stage 0 if no spawn manager is returned.
		int curStage = 0;
		WorldSpawnManager sm = GameState.Instance().SpawnManager();
		if (sm)
		{
			curStage = sm.CurrentStage();
		}
		int prefabIndex; 
		// The spawner's x position serves as the distance used by the spacing rules.
		this.spawnedPowerup = GetRandomPowerup(curStage, out prefabIndex, this.transform.position.x, this.transform.position);
		if (this.spawnedPowerup)
		{
			this.spawnedPowerup.transform.rotation = Quaternion.identity;
			Powerup p = this.spawnedPowerup.GetComponent<Powerup>();
			p.SetOwnerSpawner(this, prefabIndex);
			p.gameObject.tag = "spawned_powerups";
			// Parenting makes the powerup move with its spawner until it is recycled.
			p.myTransform.parent = this.myTransform;
		}
        else
        {
            Debug.LogError("Couldn't spawn random powerup");
        }

		base.OnSpawnedInWorld();
	}
	
	private static void InitPowerupFrequencies()
	{}
	
	/// <summary>
	/// The rules a candidate must pass are checked in this order. Boosts are refused below 15%
	/// rotation, and region warps need at least two regions cleared, three left and 20 s since the
	/// last warp. The required item must be unlocked. Each non-coin type must keep its minimum
	/// distance from where it last spawned. Last comes the stage window, where a mMaxStage of -1
	/// means no upper limit.
	/// </summary>
	private bool ValidatePrefabSpawnChoice(PowerupPrefabInfo info, int stageNum, float forDistance)
	{
        float rotationPct = GameState.Instance().GetRotationPct();
		Player p = GetPlayer();
		Powerup pComp = info.Prefab.GetComponent<Powerup>();
		if (info.Prefab == null)
		{
			Debug.LogError("Prefab info for powerup is null");
			return false;
		}
		bool itemUnlocked = p.StatsLogic().IsItemUnlocked(p.Stats(), info.mRequiredItemUnlock);
        if (pComp != null  &&   pComp.mType == Powerup.PowerupType.PT_Boost  &&  rotationPct < 0.15f)
		{
			return false;
		}
		if (pComp != null &&
			pComp.mType == Powerup.PowerupType.PT_RegionWarp)
		{
			WorldSpawnManager spawnManager = GameState.Instance().spawnManager;
			if (spawnManager.GetStageGridRemaining() < 3 ||
				spawnManager.GetStageGridProgress() < 2)
			{
				return false; //Don't allow time warp until you've gone through at least two regions, and there are at least 3 left
			}
			if (lastTimeUsedRegionWarp > 0.0f &&
				(Time.time - lastTimeUsedRegionWarp) < 20.0f)
			{
				return false; //Only spawn region warps 20 seconds after repositioning
			}
		}
		if (p && info.mRequiredItemUnlock != ItemID.Undefined && itemUnlocked == false)
		{
			return false;
		}
		int powIdx = (int)pComp.mType;
		// For example, a boost last placed at x 1000 with a minimum gap of 500 is refused for a
		// spawner at x 1300, because the gap is only 300.
		if (p && 
			mPerPowerupTypeDistanceSpawned[powIdx] != 0  && 
			pComp.mType != Powerup.PowerupType.PT_Coin && //useless to do distance check on these
			(forDistance - mPerPowerupTypeDistanceSpawned[powIdx]) < info.mMinDistanceBetween)
		{
			return false;
		}
		
		return (stageNum >= info.mMinStage && (info.mMaxStage == -1 || stageNum <= info.mMaxStage));
	}
	
	private Player GetPlayer()
	{
		return GameState.Instance().mPlayer;
	}
	
	/// <summary>
	/// On failure it returns null and leaves prefabIndex at -1; on success the pick is recorded as
	/// this spawner's spawnedPrefabIndex and in the distance table.
	/// </summary>
	private GameObject GetRandomPowerup(int stageNum, out int prefabIndex, float forDistance, Vector3 position)
	{
		prefabIndex = -1;
        float rotationPct = GameState.Instance().GetRotationPct();
		Player p = GetPlayer();
		int xPos = Mathf.RoundToInt(position.x);
		int yPos = Mathf.RoundToInt(position.y);
		// The seed mixes the date seed, x times 20 and a wrapped y, so the same spot gives the
		// same pick on the same day. For x 100 and a wrapped y of 5, it adds 2005.
		GameRandom.Init(GameState.Instance().GetDateSeed() + xPos * 20 + GameUtilities.Wrap(yPos, 0, 20));
		PowerupPrefabInfo[] powerupPrefabs = spawnManager.mPowerupPrefabs;
		validPowerupIndices.Clear();
		float totalWeight = 0.0f;
		
		int forceSpawnPrefab = -1;
		
		m_RegionCurrentSpawnIndex++;
		float initialBoostCutOff = 0.8f;
		// Past 80% rotation with the speed boost unlocked, one draw in four forces a boost and
		// skips every validation rule. If no boost prefab exists, the forced index stays -1 and
		// the normal pick runs.
		if ( rotationPct > initialBoostCutOff &&
				p.StatsLogic().IsItemUnlocked(p.Stats(), ItemID.Pickup_SpeedBoost)  &&  
				GameRandom.Range(0.0f, 1.0f) < 0.25f)
		{
			forceSpawnPrefab = boostPowerupIdx;
		}  
		
		if ( forceSpawnPrefab == -1 )
		{
			for (int i = 0; i < powerupPrefabs.Length; i++)
			{
				if (ValidatePrefabSpawnChoice(powerupPrefabs[i], stageNum, forDistance))
				{
					totalWeight += powerupPrefabs[i].mFrequency;
					validPowerupIndices.Add(i);
				}
			}
		}
		if ( forceSpawnPrefab != -1  ||
			(validPowerupIndices.Count > 0 && totalWeight > 0.0f) )
		{
			if (forceSpawnPrefab == -1)
			{
				// One draw over the total weight picks the candidate whose share it falls in; the last
				// one is the fallback, so a valid list always yields a pick.
				float pick = GameRandom.Range(0.0f, totalWeight);
				for (int i = 0; i < validPowerupIndices.Count; i++)
				{
					// With frequencies 1 and 3, the total is 4. A draw of 0.4 drops below zero on
					// the first entry and picks it. A draw of 2.5 leaves 1.5 after the first
					// entry, so the second entry is chosen.
					pick -= powerupPrefabs[validPowerupIndices[i]].mFrequency;
					if (i == validPowerupIndices.Count - 1 ||
						pick < 0.0f)
					{
						prefabIndex = validPowerupIndices[i];
						break;
					}
				}
			}
			else
			{
				prefabIndex = forceSpawnPrefab;
			}

			GameObject originalObject = spawnManager.mPowerupPrefabs[prefabIndex].Prefab;
			this.spawnedPrefabIndex = prefabIndex;
			GameObject powerupObj = GetPowerup(prefabIndex, position);
			Powerup newPowerup = powerupObj.GetComponent<Powerup>();
			
			newPowerup.SetSpawnableActive(true);
			// Stores the spawner's x, which is the same value passed as forDistance.
			mPerPowerupTypeDistanceSpawned[(int)newPowerup.mType] = this.transform.position.x;
			
			return powerupObj;
		}

		Debug.LogError("no valid powerups found :( ");
		return null;
	}
	
	/// <summary>
	/// Moves every recorded spawn position by the same delta as the teleport, so distance
	/// differences stay the same.
	/// </summary>
	public static void PlayerTeleportedToOrigin(float moveDelta)
	{
		for (int i = 0; i < mPerPowerupTypeDistanceSpawned.Length; i++)
		{
			mPerPowerupTypeDistanceSpawned[i] += moveDelta;
		}
	}
}
