/*
 * Handles a pickup that the player collects by touching it. OnTriggerEnter reacts only to the
 * player's collider, and only once per spawn. It drops the touch if a building lies between the
 * pickup and the player. If the player can take the pickup, DoTouchPlayer tells the player, plays
 * a pooled hit effect and calls DoDeath. DoDeath returns the object to the spawn manager's bucket
 * or to the owning random spawner's queue, or destroys it if it is a daily collectible. The static
 * spawnManager and the allSpawnedPowerups list are shared by every instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Powerup : SpawnObjectScriptBase
{
	/// <summary>
	/// Base radius before scaling: ResetRadius multiplies it by WorldSpawnManager.powerupScale, so
	/// 20 with a scale of 1.5 gives a collider radius of 30.
	/// </summary>
	public float defaultCollisionRadius = 20.0f;
	
	public enum PowerupType
	{
		PT_Boost,
		PT_Jump,
		PT_Coin,
		PT_Pain,
		PT_RegionWarp,
		PT_Shield,
		/// <summary>
		/// The three daily collectibles are tested as an int range from DailyCollectible1 to
		/// DailyCollectible3, so they must stay next to each other and in this order.
		/// </summary>
		PT_DailyCollectible1,
		PT_DailyCollectible2,
		PT_DailyCollectible3,
		/// <summary>
		/// This value sizes Powerup_RandomSpawner's per-type distance array, which is indexed by
		/// (int)mType.
		/// </summary>
		PT_PowerupTypeCount, //DO NOT ADD TYPES AFTER THIS
	}

	/// <summary>
	/// Assigned by Powerup_RandomSpawner.ResetRound; DoDeath uses it to return bucket-spawned
	/// pickups.
	/// </summary>
	static public WorldSpawnManager spawnManager;
	
	public PowerupType mType;
	public AudioClip mPickupSound;
	public	ParticleSystem mHitEffect;

	/// <summary>
	/// Set through SetOwnerSpawner; a non-null owner makes DoDeath return the object to that
	/// spawner's queue at mySpawnerPrefabIndex.
	/// </summary>
	[System.NonSerialized]
	public Powerup_RandomSpawner mySpawner = null;
	[System.NonSerialized]
	private int mySpawnerPrefabIndex = -1;
	
	/// <summary>
	/// Blocks a second pickup from the same spawn; it is cleared again by OnSpawnedInWorld and
	/// SetOwnerSpawner.
	/// </summary>
	bool hit = false;
    /// <summary>
    /// Set by ResetRadius, so a second SetupTemplate_WorldLoaded on the same object logs a warning.
    /// </summary>
    public bool setRadius = false;
    
    /// <summary>
    /// Every instance adds itself here in Awake; ResetAllPowerupsList empties the list.
    /// </summary>
    public static List<Powerup> allSpawnedPowerups = new List<Powerup>(1000);

	public override bool IsDynamic()
	{
		return true;
	}

    /// <summary>
    /// Region warps keep their authored collider size. Other types resize a CapsuleCollider if
    /// there is one, else a SphereCollider. setRadius is set even when nothing was resized.
    /// </summary>
    public void ResetRadius(GameState game)
    {
        float newRadius = WorldSpawnManager.powerupScale * this.defaultCollisionRadius;
        if (mType != Powerup.PowerupType.PT_RegionWarp)
        {
            CapsuleCollider cc = this.gameObject.GetComponent<CapsuleCollider>();
            if (cc != null)
            {
                if (cc.radius != newRadius)
                {
                    cc.radius = newRadius;
                }
            }
            else
            {
                SphereCollider sp = this.gameObject.GetComponent<SphereCollider>();
                if (sp != null)
                {
                    if (sp.radius != newRadius)
                    {
                        sp.radius = newRadius;
                    }
                }
            }
        }

        this.setRadius = true;
    }

    public override void SetupTemplate_WorldLoaded()
	{
        base.SetupTemplate_WorldLoaded();

		// Skips in edit mode and when no GameState exists yet.
		if (GameState.Instance() == null || !Application.isPlaying) { return; }

        if (setRadius)
        {
            Debug.LogWarning("Double set radius!", this.gameObject);
        }

        GameState game = GameState.Instance();
        // The editor flag leaves collider radii untouched.
        if (game && !game.editor)
        {
            ResetRadius(game);
        }


	}

	public override void OnSpawnedInWorld() 
	{
		// With classIdx at -1, DoDeath cannot use the bucket path and falls back to the spawner or
		// destroy paths.
		if (Debug.isDebugBuild && (classIdx == -1))
		{
		  Debug.LogWarning( "Powerup spawned without a spawnable class index..." );
		}
		
		// Cleared before the base call so that a reused pickup can be collected again.
		hit = false;

		base.OnSpawnedInWorld();
	}

	void OnTriggerEnter(Collider other) 
	{
		Player player = GameState.Instance().mPlayer;
		if ( other == player.GetComponent<Collider>() )
		{
			if (hit == true)
			{
				return;
			}
			
			// Set before the occlusion test, so a pickup blocked by a building is not collected by
			// a later trigger entry during this spawn.
			hit = true;

			PlayerStats stats = GameState.Instance().mStatsLogic;
			PlayerCurrentStats curStats = GameState.Instance().mStats;
			Vector3 pickupPos = GetComponent<Collider>().bounds.center;
			
			//disable pickup effect if a world collider is in the way
			Vector3 rayDir = other.bounds.center - pickupPos;
			RaycastHit hitInfo;
			// Casts from the pickup's center toward the player's center, limited to their distance
			// and to the buildings layer only.
			if (Physics.Raycast(pickupPos, rayDir.normalized, out hitInfo, rayDir.magnitude, 1 << GameState.LAYER_BUILDINGS))
			{
				return;
			}
			
			// Magnet abilities only add the player's magnet effect; collection itself goes through
			// DoTouchPlayer either way.
			if (player.CanGrabPowerup(this.mType))
			{
				if (stats.IsAbilityActive(curStats, ItemID.Ability_Magnet) ||
					stats.IsAbilityActive(curStats, ItemID.Ability_Magnet2))
				{
					player.TriggerMagnetEffect( );
				}
				
				DoTouchPlayer( player );
			}
		}
	}
	
	private void DoTouchPlayer(Player p)
	{
		p.NotifyTouchedPowerup(this.mType, this.mPickupSound);
		// mHitEffect works only as an on/off switch; the particle system that plays comes from the
		// spawn manager's FX pool for this type.
		if (mHitEffect)
		{
			ParticleSystem hitEffect = GameState.Instance().spawnManager.GetPowerupFX(this.mType, this.gameObject);
			if (hitEffect)
			{
				// Moves the effect 50 units along x from the pickup's position.
				Vector3 heightOffset = new Vector3(50, 0, 0);

				hitEffect.gameObject.transform.position = this.transform.position + heightOffset;
				hitEffect.gameObject.SetActive(true);
				hitEffect.time = 0;
				hitEffect.Play();
				
				GameState.Instance().spawnManager.RecyclePowerupFX(this.gameObject, hitEffect, this.mType);
			}
		}
		
		this.DoDeath();
	}

	public void SetOwnerSpawner(Powerup_RandomSpawner spawner, int prefabIdx)
	{
		this.hit = false;
		this.mySpawner = spawner;
		this.mySpawnerPrefabIndex = prefabIdx;
	}
	
	private void DoDeath()
	{
		// Cleared before any recycling branch runs.
		this.spawnedChunkIdx = -1;
		
		if (classIdx >= 0)
		{
		  // The recycled flag keeps a pickup already in a bucket from being returned a second
		  // time.
		  if ( recycled == false )
		  {
			spawnManager.RecycleBuildingIntoBucket( this, classIdx, true, false );
		  }
		}
		else if ( mySpawner != null )
		{
			Powerup_RandomSpawner.RecyclePowerup(mySpawnerPrefabIndex, this.gameObject);
		}
		else if ((int)this.mType >= (int)Powerup.PowerupType.PT_DailyCollectible1 &&
				 (int)this.mType <= (int)Powerup.PowerupType.PT_DailyCollectible3)
		{
			Destroy(this.gameObject); //don't recycle collectibles
		}
		else //failsafe
		{
			// Any other pickup is left in the scene as it is; the warning shows only in debug
			// editor sessions.
			if (Debug.isDebugBuild && UnityEngine.Application.isEditor)
			{
				string parentName = "";
				if (gameObject.transform.parent)
				{
					parentName = gameObject.transform.parent.gameObject.name;
				}

				Debug.LogWarning(  "Couldn't recycle powerup: " + gameObject.name + 
								   " parent name: " + parentName + 
								   " Type: " + mType + " Spawner prefab index: " + mySpawnerPrefabIndex + 
								   "classIdx: " + classIdx);
			}
		}
	}
	
	/// <summary>
	/// Turns off the collider, then pulls the pickup toward a point 10 units ahead of the player in
	/// x, plus 0.05 of the player's desired velocity, at the pickup's own height. At the end it
	/// collects itself if the player can still grab it.
	/// </summary>
	private IEnumerator LerpToPlayer(Player p)
	{
		this.GetComponent<Collider>().enabled = false;
		float time = 0.25f;
		float timeLeft = time;
		Transform t = this.transform;
		Transform playerT = p.transform;
		while (timeLeft > 0)
		{
			// Frames with zero deltaTime, such as while paused, leave the timer where it is.
			if (Time.deltaTime > 0.0f)
			{
				timeLeft -= Time.deltaTime;
				// The blend is eased by squaring: at 0.125 s of the 0.25 s, the fraction is 0.5,
				// and squared it becomes 0.25.
				float pct = Mathf.Clamp((time - timeLeft) / time, 0, 1);
				pct *= pct;
			
				Vector3 desiredPos = playerT.position + new Vector3(10, 0, 0) + (p.mDesiredVelocity * 0.05f);
				desiredPos.y = t.position.y;
				t.position = Vector3.Lerp(t.position, desiredPos, pct);

				float distSqr = (desiredPos - t.position).sqrMagnitude;
				// Stops early once within 5 units, compared as a squared distance of 25.
				if (distSqr < 5 * 5) 
				{
					break;
				}
			}
			yield return null;
		}

		if (p.CanGrabPowerup(this.mType))
		{
			DoTouchPlayer(p);
		}
	}
	
	//Also resets for the next run
	public  static void ResetAllPowerupsList()
	{
		// Only empties the registry; no pickup objects are touched.
		allSpawnedPowerups.Clear();
	}
	
	void Awake()
	{
		// Registers the instance as soon as it is created, including pooled copies made
		// off-screen.
		allSpawnedPowerups.Add(this);
	}
}
