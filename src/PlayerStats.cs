using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerObjective
{
    public PlayerStatType mType;
    public bool mIsCounterValue; // If true, the player's stat value never resets over multiple rounds. 
                                 // Requires that the player features collecting this stat CONSECUTIVELY.
    public int mValue;
    public int mXPReward = 100;

    public PlayerObjective() { }
}
   
[Serializable]
public class RandomObjectiveParms
{
    public PlayerStatType type;
    public int minVal;
    public int maxVal;

    public RandomObjectiveParms() { }
}


[Serializable]
public class RandomObjectiveCollection
{
    public RandomObjectiveParms[] mParms;

    public RandomObjectiveCollection() { }
}
    

[Serializable]
public class PlayerAbility
{
    public string SpriteName;

    public ItemID Item;
    
    public ItemID ReplaceItem; // If this item is unlocked, then the replaced item won't be available as an ability
    
    public string Description => StringManager.GetString("player_" + Item.ToString() + "_desc");
    public string Name => StringManager.GetString("player_" + Item.ToString());
}
[Serializable]
public class ItemUnlock
{
    public ItemID mItemID;

    public string mItemName => StringManager.GetString(mItemID.ToString());
    public string mItemDesc => StringManager.GetString(mItemID.ToString() +"_desc");
    public Texture mItemTexture;

    public ItemUnlock()
    {
    }
}

[Serializable]
public class PlayerLevelDefinition
{
    public ItemID[] mUnlocks;
    public int requiredXP = 3;
    public int triReward = 200;

    public PlayerLevelDefinition()
    {
    }
}

/// <summary>
/// Tracks a player's save data. 
/// </summary>
[Serializable]
public class PlayerCurrentStats
{
    public int Level = 1;
    public int mXpTowardsNextLevel;
    public int[] mAssignedAbilities = new int[3];
    public long[] mStatsTotals;

    // Objectives
    public int[] mCurrentObjectives = new int[3];
    public long[] mCurrentObjectiveTotals;
    public bool mPendingLevelup;
    public bool[] mObjectiveStates;
    public bool[] mUnlockedItems;
    public int mSaveDateCode;
    public int mCurrentRoundPendingXP;

    // Custom Gameplay Tracking
    public long[] mCurrentRoundStats;
    public bool bCollidedThisRegion; 

    public int leftDecal = -1;
    public int rightDecal = -1;

    public PlayerCurrentStats()
    {
    }
}

/// <summary>
/// Handles all operations for a player's stats. 
/// 
/// This handles each player's levelling, the objectives per level, ability upgrading, and saving/loading.
/// </summary>
public class PlayerStats : MonoBehaviour
{
    // These must also be in XPManager.cs!
    public const string TRIS_AIR_RUN = "TRIS_AIR_RUN";
    public const string REGIONS_NO_COLLISIONS = "PERFECT_RUN";
    public const string WORLD_PORTALS = "PORTALS";
    public const string CLOUDS_TOUCHED = "CLOUDS_RUN";
    public const string REGIONS_CLEARED_APOC = "APOCALYPSE"; // Social Name: Disaster Artist

    public const string POINTS_RUN = "POINTS_RUN";
    public const string LEVEL = "FURTHEST";

    // Strings shared between GameState and PlayerStats
    public static string STATNAME_OBJECTIVE_PROGRESS = "objective_progress_";
    public static string STATNAME_OBJECTIVE_SLOT = "objective_slot_";
    public static string STATNAME_LEVEL = "Stats.Level";
    public static string STATNAME_XP_TO_NEXT_LEVEL = "Stats.XPTowardsNext";
    public static string DAILY_CHALLENGE = "DAILY_CHALLENGE"; // Used by IGP API

    #region Levels/Objectives/Abilities

    /// <summary>
    /// Definition for each level. Basically a "Challenge" where the player needs to complete multiple objectives at a time to level up.
    /// NOTE: PlayerStats assumes this array is ordered by level requirement. This determines what objectives we pull from in the main screen UI.
    /// </summary>
    public PlayerLevelDefinition[] mLevelDefs;

    // This data should already be in canonical ascending-level order, and the indices must be saved in the serialized data. Otherwise we will need to convert on Load to the canonical order.
    public PlayerObjective[] mAllObjectives;

    public ItemUnlock[] mItemDefs; // Ordered by item unlock order, not item ID

    public PlayerAbility[] mAbilityDefs; // NOTE: this is ordered by Ability images, not AbilityManager.AbilityType.

    /// <summary>
    /// Indices into mItemDefs in ItemID order, so it can be indexed by ItemID.
    /// </summary>
    private static int[] mItemLookup;
    
    public static PlayerObjective[] mDailyObjectives;

    /// <summary>Start must be called before gamestate reads anything from playerstats/objective data.</summary>
    private void InitItemLookup()
    {
        // The lookup is static and built once per process, from the first instance's mItemDefs.
        // Items without a definition keep -1.
        if (mItemLookup == null)
        {
            mItemLookup = new int[Enum.GetValues(typeof(ItemID)).Length];
            for (int i = 0; i < mItemLookup.Length; i++)
            {
                mItemLookup[i] = -1;
            }

            for (int i = 0; i < mItemDefs.Length; i++)
            {
                int itemId = (int) mItemDefs[i].mItemID;
                if (itemId >= 0 && itemId < mItemLookup.Length)
                {
                    mItemLookup[itemId] = i;
                }
                else
                {
                    Debug.LogError("Error: Item lookup tried to access invalid item index: " + itemId);
                }
            }
        }
    }

    /// <summary>
    /// Returns an ItemUnlock given an ItemID. Faster to use this instead of a linear search.
    /// </summary>
    public ItemUnlock GetItemUnlock(ItemID id)
    {
        // This returns null until InitItemLookup has run, which makes every item read as locked.
        if (mItemLookup == null)
            return null;
        int lookup = mItemLookup[(int) id];
        
        if (lookup >= 0)
            return mItemDefs[lookup];
        return null;
    }

    /// <summary>
    /// Returns whether a player has unlocked the given decal.
    /// </summary>
    public bool IsDecalUnlocked(PlayerCurrentStats stats, ItemID itemID)
    {
        return IsItemUnlocked(stats, itemID);
    }

    /// <summary>
    /// Returns whether a player has unlocked the given item.
    /// </summary>
    public bool IsItemUnlocked(PlayerCurrentStats stats, ItemID itemID)
    {
        // An item with no ItemUnlock definition counts as locked even if its flag is set.
        return GetItemUnlock(itemID) != null && (stats.mUnlockedItems[(int) itemID]);
    }

    /// <summary>
    /// Returns whether the player has unlocked & assigned the given ability.
    /// </summary>
    public bool IsAbilityActive(PlayerCurrentStats stats, ItemID abilityID)
    {
        if (!IsItemUnlocked(stats, abilityID))
            return false;
        for (int i = 0; i < stats.mAssignedAbilities.Length; i++)
        {
            if (stats.mAssignedAbilities[i] != -1)
            {
                int ability = stats.mAssignedAbilities[i];
                // Slots hold indices into mAbilityDefs, not ItemIDs, so the comparison goes
                // through the definition.
                if (mAbilityDefs[ability].Item == abilityID)
                    return true;
            }
        }
        return false;
    }

    public bool AutoAssignAbility(PlayerCurrentStats stats, int abilityIdx)
    {
        // One slot is always assumed here. Slot items raise the count to 2 or 3, with slot 3
        // taking precedence.
        int maxAbilities = 1;
        if (IsItemUnlocked(stats, ItemID.Item_AbilitySlot2))
        {
            maxAbilities = 2;
        }

        if (IsItemUnlocked(stats, ItemID.Item_AbilitySlot3))
        {
            maxAbilities = 3;
        }

        // If every available slot is occupied, the last available slot is overwritten.
        int foundSlot = maxAbilities - 1; // by default, just squash it into the last slot we can get

        for (int i = 0; i < maxAbilities; i++)
        {
            if (stats.mAssignedAbilities[i] == -1)
            {
                Debug.Log("slot was empty: " + i);
                foundSlot = i;
                break;
            }
        }

        SetAbilityActive(stats, abilityIdx, foundSlot, true);
        return true;
    }

    /// <summary>
    /// Returns how many ability slots the player has currently.
    /// </summary>
    public int UnlockedAbilities(PlayerCurrentStats stats)
    {
        if (IsItemUnlocked(stats, ItemID.Item_AbilitySlot3))
            return 3;
        if (IsItemUnlocked(stats, ItemID.Item_AbilitySlot2))
            return 2;
        // Without a slot item, a single slot exists only once Ability_Magnet is unlocked.
        if (IsItemUnlocked(stats, ItemID.Ability_Magnet))
            return 1;
        return 0;
    }

    /// <summary>
    /// Sets the given ability to active or inactive.
    /// </summary>
    /// <param name="abilityIdx">Ability to modify.</param>
    /// <param name="active">Whether to set the ability to active/inactive or vice versa.</param>
    public void SetAbilityActive(PlayerCurrentStats stats, int abilityIdx, int slotIdx, bool active)
    {
        if (active)
        {
            stats.mAssignedAbilities[slotIdx] = abilityIdx;
        }
        else
        {
            stats.mAssignedAbilities[slotIdx] = -1;
        }
    }

    /// <summary>
    /// Returns whether the player actually has any attachments assigned. 
    /// </summary>
    public bool PlayerHasAttachments(PlayerCurrentStats stats)
    {
        bool anyEquipped = false;

        foreach (var ability in stats.mAssignedAbilities)
        {
            if (ability != -1)
            {
                anyEquipped = true;
                break;
            }
        }

        return anyEquipped;
    }

    /// <summary>
    /// Returns level progression index of current level.
    /// </summary>
    int TierIndex(PlayerCurrentStats stats)
    {
        return stats.Level - 1;
    }

    /// <summary>
    /// Returns whether we're at the max level currently. Getter helper making code more readable.
    /// </summary>
    public bool IsMaxLevel(PlayerCurrentStats stats)
    {
        return stats.Level == GetMaxLevel();
    }

    public static int GetMaxLevel()
    {
        return 24;
    }

    public void SaveToDisk(PlayerCurrentStats stats, bool saveOnline = true)
    {
        SerializeStats(stats, true);
        SaveGame.Save(false, saveOnline);
    }

    public void Load(PlayerCurrentStats stats)
    {
        SerializeStats(stats, false);
    }

    public void RegisterSaveKeys(List<SaveKeySignature> keys)
    {
        const int defaultLevel = 1;
        // Level, XP, date code and objective data use Greater updates, while decals and ability
        // slots use Never.
        keys.Add(new SaveKeySignature
        {
            key = STATNAME_LEVEL, type = SaveKeyType.Int, defaultVal = defaultLevel,
            updateType = SaveUpdateType.Greater,
        });
        keys.Add(new SaveKeySignature { key = STATNAME_XP_TO_NEXT_LEVEL, type = SaveKeyType.Int, updateType = SaveUpdateType.Greater });
        keys.Add(new SaveKeySignature
        {
            key = "datecode", type = SaveKeyType.Int,
            updateType = SaveUpdateType.Greater
        });
        keys.Add(new SaveKeySignature
        {
            key = "leftDecal", type = SaveKeyType.Int, defaultVal = -1,
            updateType = SaveUpdateType.Never
        });
        keys.Add(new SaveKeySignature
        {
            key = "rightDecal", type = SaveKeyType.Int, defaultVal = -1,
            updateType = SaveUpdateType.Never
        });


        // And the stat keys

        for (int i = 0; i < 3; i++)
        {
            keys.Add(new SaveKeySignature { key = "ability_slot_" + i, type = SaveKeyType.Int, defaultVal = -1, updateType = SaveUpdateType.Never});
            keys.Add(new SaveKeySignature { key = STATNAME_OBJECTIVE_SLOT + i, type = SaveKeyType.Int, defaultVal = -1, updateType = (SaveUpdateType.Greater)});
            keys.Add(new SaveKeySignature { key = STATNAME_OBJECTIVE_PROGRESS + i, type = SaveKeyType.Long, defaultVal = 0L, updateType = (SaveUpdateType.Greater) });
        }
        
        string[] statTypeNames = Enum.GetNames(typeof(PlayerStatType));
        // Starts at 1 so that the first PlayerStatType name gets no save key. This must stay in
        // step with SerializeStats.
        for (int i = 1; i < statTypeNames.Length; i++)
        {
            keys.Add(new SaveKeySignature
            {
                key = statTypeNames[i], type = SaveKeyType.Long,
                updateType = SaveUpdateType.Greater
            });
        }

        for (int i = 0; i < mAllObjectives.Length; i++)
        {
            keys.Add(new SaveKeySignature { key = "ObjectiveState_" + i, type = SaveKeyType.Int, updateType = SaveUpdateType.Greater });
        }
    }
    
    /// <summary>
    /// Handles all serialization & deserialization of the player's stats. Also handles validation of loaded data.
    /// </summary>
    /// <returns>Whether the serialization succeeded.</returns>
    bool SerializeStats(PlayerCurrentStats stats, bool save)
    {
        SaveGame.SerializeItem(ref stats.Level, STATNAME_LEVEL, save, 1);
        SaveGame.SerializeItem(ref stats.mXpTowardsNextLevel, STATNAME_XP_TO_NEXT_LEVEL, save);

        // The level is clamped, and unlocks are rebuilt from it, before abilities and objectives
        // are read. The ability upgrade and objective validation both query the unlock table.
        if (!save)
        {
            int max = GetMaxLevel();

            if (stats.Level > max)
            {
                Debug.Log("Level exceeded the max!");
                stats.Level = max;
            }

            AutoUnlockItemsFromLevel(stats);
        }

        string[] statTypeNames = Enum.GetNames(typeof(PlayerStatType));
        // mStatsTotals must have exactly one entry per PlayerStatType. On a mismatch nothing after
        // this point is saved or loaded.
        if (statTypeNames.Length != stats.mStatsTotals.Length)
        {
            Debug.LogError("Error trying to serialize player stats!");
            return false;
        }
        // Index 0 of PlayerStatType is never saved, matching the keys registered in
        // RegisterSaveKeys.
        for (int i = 1; i < statTypeNames.Length; i++)
        {
            SaveGame.SerializeItem(ref stats.mStatsTotals[i], statTypeNames[i], save);
        }

        // Abilities
        for (int i = 0; i < stats.mAssignedAbilities.Length; i++)
        {
            SaveGame.SerializeItem(ref stats.mAssignedAbilities[i], "ability_slot_" + i, save, -1);
        }

        if (!save)
        {
            CheckUpgradeAbilities(stats);
        }

        // Objectives

        if (!save) // Loading is where we assign new objectives, so clear the current ones
        {
            for (int i = 0; i < stats.mCurrentObjectives.Length; i++)
            {
                stats.mCurrentObjectives[i] = -1;
            }
        }

        // Load states for all objectives first, so we know what's pending validation.
        for (int i = 0; i < stats.mObjectiveStates.Length; i++)
        {
            int val = stats.mObjectiveStates[i] ? 1 : 0;
            SaveGame.SerializeItem(ref val, "ObjectiveState_" + i, save);
            if (!save)
            {
                stats.mObjectiveStates[i] = val == 1;
            }
        }

        for (int i = 0; i < stats.mCurrentObjectives.Length; i++)
        {
            // This is computed before the saved value is read and is only used when the key is
            // absent. Earlier slots in this loop are already loaded, so the default avoids
            // duplicating their objectives.
            int defaultValue = FindValidObjectiveIndex(stats, i);
            
            //Index of objective we used to track seed, now track progress
            SaveGame.SerializeItem(ref stats.mCurrentObjectives[i], STATNAME_OBJECTIVE_SLOT + i, save, defaultValue);
            SaveGame.SerializeItem(ref stats.mCurrentObjectiveTotals[i], STATNAME_OBJECTIVE_PROGRESS + i, save, 0L);

            // ignoreAssigned is true because the objective sits in the slot being checked and
            // would otherwise count as a duplicate of itself.
            if (!save && stats.mCurrentObjectives[i] > -1 && !ValidateObjective(stats, stats.mCurrentObjectives[i], true)) // we want to validate before we assign a new one. Otherwise it'll just be overwritten for us.
            {
                Debug.Log("Attempting to fix broken objective. Objective index:" + stats.mCurrentObjectives[i]);
                stats.mCurrentObjectives[i] = FindValidObjectiveIndex(stats, i);
                stats.mCurrentObjectiveTotals[i] = 0;
            }
        }


        if (!save)
        {
            for (int i = 0; i < stats.mCurrentObjectives.Length; i++)
            {
                if (stats.mCurrentObjectives[i] == -1)
                {
                    AssignObjectiveForSlot(i, stats);
                }
            }
        }

        SaveGame.SerializeItem(ref stats.mSaveDateCode, "datecode", save, -1);

        SaveGame.SerializeItem(ref stats.leftDecal, "leftDecal", save, -1);
        SaveGame.SerializeItem(ref stats.rightDecal, "rightDecal", save, -1);

        // This runs on save as well as load, so a decal in a locked badge area is reset to -1
        // before it is written.
        ValidateDecalAssignments(stats);

        return true;
    }

    public void ValidateDecalAssignments(PlayerCurrentStats stats)
    {
        if (!IsItemUnlocked(stats, ItemID.Feature_BadgeArea1))
            stats.leftDecal = -1;
        if (!IsItemUnlocked(stats, ItemID.Feature_BadgeArea2))
            stats.rightDecal = -1;
    }

    /// <summary>
    /// For the given ability, return the index of the item that will replace it.
    /// </summary>
    /// <returns>Index of replacement ability, in mAbilityDefs. </returns>
    public int GetReplacementAbilityIdx(PlayerAbility a, PlayerCurrentStats stats)
    {
        // this is done on the fly when a match is found because I don't want to bother generating this map at load, especially since an upgrade wouldn't typically come into play
        // until later in the game when this is called anyway
        for (int i = 0; i < mAbilityDefs.Length; i++)
        {
            // The first definition in mAbilityDefs order whose ReplaceItem matches and is unlocked
            // wins. One call performs a single replacement step.
            if (mAbilityDefs[i].ReplaceItem == a.Item)
            {
                if (IsItemUnlocked(stats, mAbilityDefs[i].Item))
                {
                    // We've found the ability to replace it with. Replace it!
                    return i;
                }
            }
        }

        return -1;
    }

    public void CheckUpgradeAbilities(PlayerCurrentStats stats)
    {
        // Check if any abilities are assigned that are meant to be overwritten at some point by another ability
        for (int i = 0; i < stats.mAssignedAbilities.Length; i++)
        {
            if (stats.mAssignedAbilities[i] != -1)
            {
                // Assigned values are used directly as mAbilityDefs indices, so they must be -1 or
                // within range.
                var a = mAbilityDefs[stats.mAssignedAbilities[i]];
                int replaceIdx = GetReplacementAbilityIdx(a, stats);
                if (replaceIdx >= 0) // found replacement
                {
                    stats.mAssignedAbilities[i] = replaceIdx;
                }
            }
        }
    }

    public int GetLevelToUnlockItem(ItemID item)
    {
        for (int i = 0; i < mLevelDefs.Length; i++)
        {
            PlayerLevelDefinition levelDef = mLevelDefs[i];
            for (int j = 0; j < levelDef.mUnlocks.Length; j++)
            {
                if (levelDef.mUnlocks[j] == item)
                {
                    // Unlocks in mLevelDefs[i] are granted when leaving level i + 1, so the item
                    // first becomes available at level i + 2. For example, an item in
                    // mLevelDefs[0] unlocks on reaching level 2. Returns -1 when no level lists
                    // the item.
                    return i + 2;
                }
            }
        }

        return -1;
    }

    public void AutoUnlockItemsFromLevel(PlayerCurrentStats stats)
    {
        // This replaces the whole unlock table from the level alone, so any unlock not listed in
        // mLevelDefs is lost. The table is sized from mItemLookup, so InitItemLookup must have run
        // first.
        stats.mUnlockedItems = new bool[mItemLookup.Length];
        
        // Iterate over every level < current, and unlock everything
        for (int i = 0; i < stats.Level - 1; i++)
        {
            for (int j = 0; j < mLevelDefs[i].mUnlocks.Length; j++)
            {
                int ind = (int) mLevelDefs[i].mUnlocks[j];
                stats.mUnlockedItems[ind] = true;
            }
        }
    }

    /// <summary>
    /// Initializes the player stats for the first time. 
    /// </summary>
    public void InitializeStats(PlayerCurrentStats stats)
    {
        // Arrays are allocated and the item lookup is built before the default load, because
        // SerializeStats and AutoUnlockItemsFromLevel index into them.
        numStats = Enum.GetValues(typeof(PlayerStatType)).Length;
        stats.mStatsTotals = new long[numStats];
        stats.mCurrentRoundStats = new long[numStats];
        stats.mCurrentObjectiveTotals = new long[3];
        
        stats.mAssignedAbilities[0] = -1;
        stats.mAssignedAbilities[1] = -1;
        stats.mAssignedAbilities[2] = -1;

        const int level = 1;
        SetPlayerStatLevel(stats, level);
        InitItemLookup();

        GameRandom.Init(GameState.Instance().GetDateSeed());

        stats.mObjectiveStates = new bool[mAllObjectives.Length];

        // With no saved keys this fills in defaults, clamps the level, rebuilds unlocks and
        // assigns fresh objectives.
        SerializeStats(stats, false); // default load

        if (Platform.IsInitialized())
        {
            Platform.StatsPostLoad(stats);
        }

        // This runs after the load, so the date code loaded from save is always replaced with
        // today's seed.
        stats.mSaveDateCode = GameState.Instance().GetDateSeed();
    }

    public void ResetAllStats(PlayerCurrentStats stats)
    {
        // We want to preserve the player's quality setting and accepted terms setting during a reset.

        int qualSetting = SaveGame.GetInt("Quality", 0);
        int acceptedTerms = SaveGame.GetInt("acceptedTerms", 0);

        SaveGame.ResetKeys();

        // The flag is set only for the duration of InitializeStats, so its internal load yields
        // defaults instead of any remaining saved values.
        SaveGame.forceLoadDefaults = true;
        InitializeStats(stats);
        SaveGame.forceLoadDefaults = false;

        SerializeStats(stats, true); // setting everything back to default, which resets date

        SaveGame.SetInt("Quality", qualSetting);
        SaveGame.SetInt("acceptedTerms", acceptedTerms);
        
        SaveGame.Save(true, true, true);
        NGUIManager.Instance().screen_Worlds.SetDirty(false, true);
    }

    /// <summary>
    /// Resets only the data used for one round. 
    /// </summary>
    public void ResetRound(PlayerCurrentStats stats)
    {
        //For each one...
        for (int i = 0; i < numStats; i++)
        {
            //...clear it.
            stats.mCurrentRoundStats[i] = 0;
        }

        stats.mCurrentRoundPendingXP = 0;
        stats.bCollidedThisRegion = false;
    }

    /// <summary>
    /// Returns whether the given index into mAllObjectives (global data) is actually assignable.
    /// 
    /// This can happen if the index is invalid, if the objective is already active, or completed.
    /// Or if the objective depends on a feature that is disabled (ex: the Powerup Collector objective needs items to be enabled to count)
    /// </summary>
    /// <param name="objectiveIndex">Index in array of all possible objective definitions.</param>
    bool ValidateObjective(PlayerCurrentStats stats, int objectiveIndex, bool ignoreAssigned)
    {
        // Completed objectives are never reassigned.
        if (stats.mObjectiveStates[objectiveIndex])
            return false; // this is already completed. Let's not use it.

        if (!ignoreAssigned)
        {
            if (IsAssignedObjective(objectiveIndex, stats))
                return false; // this is already assigned. 
        }

        PlayerObjective objective = mAllObjectives[objectiveIndex];
        // Objectives tied to pickups or features are offered only once the matching item is
        // unlocked. All other types are always allowed.
        switch (objective.mType)
        {
            case PlayerStatType.WarpsUsed:
            {
                return IsItemUnlocked(stats, ItemID.Pickup_RegionWarp);
            }
            case PlayerStatType.ShieldsUsed:
            {
                return IsItemUnlocked(stats, ItemID.Pickup_Shield);
            }
            case PlayerStatType.JumpPowerupsUsed:
            {
                return IsItemUnlocked(stats, ItemID.Pickup_Jump);
            }
            case PlayerStatType.SpeedBoosts_Collected:
            {
                return IsItemUnlocked(stats, ItemID.Pickup_SpeedBoost);
            }
            case PlayerStatType.RegionsCleared_Apocalypse:
            {
                return IsItemUnlocked(stats, ItemID.Feature_ApocalypseMode);
            }
            default:
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Attempts to find a valid objective for us to use.
    /// </summary>
    /// <param name="slotIdx">The slot that we're trying to assign to. (This is used when we're selecting an objective that differentiates itself by xp). If not assigning, index is -1.</param>
    int FindValidObjectiveIndex(PlayerCurrentStats stats, int slotIdx)
    {
        int objectiveCount = mAllObjectives.Length;
        int[] rankings = new int[objectiveCount];
        // No objectives are offered at max level, so every slot resolves to -1.
        if (IsMaxLevel(stats))
            return -1;

        for (int i = 0; i < objectiveCount; i++)
        {
            if (!ValidateObjective(stats, i, false))
            {
                rankings[i] = -10000;
            }
            else
            {
                // Ranking starts at 1000 for a valid objective. It loses 1 for each current slot
                // already holding the same stat type, 2 per XP above slotIdx + 1, and 1 per XP
                // below it. For example, in slot 0 (target 1) an objective rewarding 100 XP scores
                // 1000 - 99 * 2 = 802.
                rankings[i] = 1000;

                var objType = mAllObjectives[i].mType;

                // -1 ranking if this same type has been selected already
                // Don't add/remove rank based on xp diff if the type is different
                for (int j = 0; j < stats.mCurrentObjectives.Length; j++)
                {
                 
                    if (stats.mCurrentObjectives[j] >= 0 && mAllObjectives[stats.mCurrentObjectives[j]].mType == objType)
                    {
                        rankings[i]--;
                    }
                }

                //slotIdx-1 = these ones should have more xp
                var targetXp = slotIdx + 1;
                int rankDist = mAllObjectives[i].mXPReward - targetXp;
                if (rankDist > 0)
                {
                    //playing around with multipliers here to find a nice balance. watch these numbers.
                    rankings[i] -= rankDist*2;
                }

                if (rankDist < 0)
                {
                    rankings[i] -= -rankDist;
                }
            }
        }

        // Starting at 0 means only positive rankings can be chosen. Invalid objectives at -10000
        // are never picked, and the result is -1 when nothing qualifies. On a tie the lowest index
        // wins because the comparison is strict.
        int maxRanking = 0;
        int saveIdx = -1;
        for (int i = 0; i < objectiveCount; i++)
        {
            if (rankings[i] > maxRanking)
            {
                maxRanking = rankings[i];
                saveIdx = i;
            }
        }

        return saveIdx;
    }

    /// <summary>
    /// Assigns a new, valid objective for the given slot. 
    /// </summary>
    /// <param name="slotIndex">Which objective slot to assign to.</param>
    /// <param name="stats">Player records</param>
    /// <returns>Index of the new objective. Optionally set are mCurrentObjectiveTotals and mCurrentObjectives</returns>
    public int AssignObjectiveForSlot(int slotIndex, PlayerCurrentStats stats)
    {
        // The slot is cleared first so that its old objective does not count toward same-type
        // penalties when the replacement is picked.
        stats.mCurrentObjectives[slotIndex] = -1;
        int newObjectiveIndex = FindValidObjectiveIndex(stats, slotIndex);
        stats.mCurrentObjectives[slotIndex] = newObjectiveIndex;
        stats.mCurrentObjectiveTotals[slotIndex] = 0;
        return newObjectiveIndex;
    }
    
    bool IsAssignedObjective(int objIndex, PlayerCurrentStats stats)
    {
        if (objIndex < 0) return false;
        for (int i = 0; i < stats.mCurrentObjectives.Length; i++)
        {
            if (stats.mCurrentObjectives[i] == objIndex)
            {
                return true;
            }
        }

        return false;
    }

    public void SetStat(PlayerStatType type, bool unlockAchievements)
    {
        string name = "";
        bool useLifetime = false;
        // Only these stat types are reported to the platform. Portals report the lifetime total,
        // and the others report the current round value.
        switch (type)
        {
            case PlayerStatType.CoinsCollected_InAir:
            {
                name = TRIS_AIR_RUN;
                break;
            }
            case PlayerStatType.Regions_NoCollisions:
            {
                name = REGIONS_NO_COLLISIONS;
                break;
            }
            case PlayerStatType.UserPortalsUsed:
            {
                useLifetime = true;
                name = WORLD_PORTALS;
                break;
            }
            case PlayerStatType.CloudsTouched:
            {
                name = CLOUDS_TOUCHED;
                break;
            }
            case PlayerStatType.RegionsCleared_Apocalypse:
            {
                name = REGIONS_CLEARED_APOC;
                break;
            }
            default:
            {
                return;
            }
        }

        PlayerCurrentStats s = GameState.Instance().mStats;
        long val = GetStat(s, type, useLifetime);
        // Values above int.MaxValue are clamped before posting.
        int valInt = (int)Math.Min(int.MaxValue, val); //We can only post the int within the max integer value.
        Platform.SetStat(name, valInt, unlockAchievements);
    }

    /// <summary>
    /// Called to update a stat, anywhere in the code!
    /// </summary>
    /// <param name="deltaAmount">Amount to add to the stat.</param>
    public void UpdateStat(PlayerCurrentStats stats, PlayerStatType type, int deltaAmount)
    {
        if (stats == null)
        {
            Debug.LogError("player current stats was null!");
            return;
        }
        
        GameState gstate = GameState.Instance();

        // Stats are dropped while playing or on game over, unless the game is in built-in mode on
        // a world with leaderboards.
        if ((gstate.mCurrentState == CurrentGameState.GS_Playing || gstate.mCurrentState == CurrentGameState.GS_GameOver) 
            && (!gstate.IsBuiltInMode() || !gstate.currentMasterWorldInfo.hasLeaderboards))
        {
            return; // No stats should be recorded while playing, as most of these stats are counters.
        }

        // Store the deltaAmount in the current stats
        stats.mCurrentRoundStats[(int)type] += deltaAmount;
        stats.mStatsTotals[(int) type] += deltaAmount;

        //Also check for custom stat updates.
        switch (type)
        {
            case PlayerStatType.RegionsCleared:
            {
                // A cleared region counts as collision-free only if no Collisions update arrived
                // since the previous clear. The flag is then reset for the next region.
                if (deltaAmount != 0)
                {
                    if (!stats.bCollidedThisRegion)
                    {
                        UpdateStat(stats, PlayerStatType.Regions_NoCollisions, 1);
                    }
                    stats.bCollidedThisRegion = false;
                }
                break;
            }
            case PlayerStatType.Collisions:
            {
                if (deltaAmount != 0)
                {
                    stats.bCollidedThisRegion = true;
                }
                break;
            }
        }

        SetStat(type, true);

        int[] objectives = GetCurrentObjectives(stats);
        for (int i = 0; i < objectives.Length; i++)
        {
            PlayerObjective obj = GetObjective(objectives[i]);
            // Only slots whose objective matches this stat type and is still incomplete accumulate
            // progress. Slot totals are kept per slot index, not per objective.
            if (obj != null && obj.mType == type && !stats.mObjectiveStates[objectives[i]])
            {
                stats.mCurrentObjectiveTotals[i] += deltaAmount;

                // A completion here can only raise a pending level-up. The level itself changes
                // later, in DoLevelup.
                if (CheckObjectiveState(stats, obj, objectives[i], i))
                {
                    CheckLevelup(stats);
                }
            }
        }
    }
    
    public bool ObjectiveIsComplete(PlayerCurrentStats stats, int objectiveIndex)
    {
        if (objectiveIndex == -1)
            return false;
        return stats.mObjectiveStates[objectiveIndex];
    }
    
    /// <summary>
    /// Gets an array of all objectives which are being tracked currently.
    /// </summary>
    public int[] GetCurrentObjectives(PlayerCurrentStats stats)
    {
        return stats.mCurrentObjectives;
    }

    /// <summary>
    /// Get definition for objective, lookup via index.
    /// </summary>
    public PlayerObjective GetObjective(int index)
    {
        if (index < 0)
            return null;
        return mAllObjectives[index];
    }

    /// <summary>
    /// Returns any bonus which should currently apply to the score.
    /// </summary>
    public float GetScoreMultiplier(PlayerCurrentStats stats)
    {
        return 1f;
    }
    
    /// <summary>
    /// Check whether an individual objective should be completed.
    /// </summary>
    bool CheckObjectiveState(PlayerCurrentStats stats, PlayerObjective obj, int objectiveIndex, int slotIndex)
    {
        bool bComplete;
        // Counter objectives compare the slot's accumulated total across rounds. Others compare
        // only this round's stat.
        if (obj.mIsCounterValue)
        {
            bComplete = stats.mCurrentObjectiveTotals[slotIndex] >= obj.mValue;
        }
        else
        {
            bComplete = (stats.mCurrentRoundStats[(int) obj.mType] >= obj.mValue);
        }

        if (bComplete)
        {
            // XP is queued only on the first completion, so calling this again for a finished
            // objective adds nothing.
            if (!stats.mObjectiveStates[objectiveIndex])
            {
                stats.mObjectiveStates[objectiveIndex] = true;
                stats.mCurrentRoundPendingXP += obj.mXPReward;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// End the current round based on the current stats.
    /// 
    /// Used to check for completed objectives. Awards xp for completed objectives. If an objective isn't complete when it should be, fixes it.
    /// </summary>
    public void EndRoundFixObjectives(PlayerCurrentStats stats)
    {
        int[] objectives = GetCurrentObjectives(stats);
        for (int j = 0; j < objectives.Length; j++)
        {
            if (objectives[j] >= 0)
            {
                PlayerObjective o = mAllObjectives[objectives[j]];
                CheckObjectiveState(stats, o, objectives[j], j);
            }
        }
    }

    /// <summary>
    /// Use to add player xp during the run. If you've gained enough xp, the level will reset back if you forget to put the check in.
    /// </summary>
    public bool CommitXPAndCheckLevelUp(PlayerCurrentStats stats, int xpAmount)
    {
        if (!IsMaxLevel(stats))
        {
            // XP moves from the round's pending pool into level progress.
            stats.mXpTowardsNextLevel += xpAmount;
            stats.mCurrentRoundPendingXP -= xpAmount;
            if(Debug.isDebugBuild) Debug.Log("Committed " + xpAmount +" towards next level. XpTowardsNextLevel: " + stats.mXpTowardsNextLevel);
            return CheckLevelup(stats);
        }

        return false;
    }

    /// <summary>
    /// Check if the player xp is enough to spend towards a levelup. Will cause level up to happen at the end of the round in DPScoreManager.
    /// (Do not call ProcessLevelup yourself)
    /// </summary>
    bool CheckLevelup(PlayerCurrentStats stats)
    {
        if (!IsMaxLevel(stats))
        {
            int reqXp = XPRequiredForLevel(stats.Level + 1);
            // Only one level-up is detected per call. Surplus carries over; for example, 150 XP
            // against 100 required leaves 50 and sets the pending flag.
            if (stats.mXpTowardsNextLevel - reqXp >= 0)
            {
                stats.mPendingLevelup = true;
                stats.mXpTowardsNextLevel -= reqXp;
                if (Debug.isDebugBuild)
                {
                    Debug.Log("CheckLevelUp returned true. New XPTowardsNextLevel: " + stats.mXpTowardsNextLevel);
                }

                return true;
            }
        }

        return false;
    }

    public int XPRequiredForLevel(int level)
    {
        // The XP needed to reach a level comes from the definition two entries below it. For
        // example, reaching level 2 reads mLevelDefs[0].requiredXP, which matches DoLevelup
        // granting mLevelDefs[Level - 1] before the level is incremented.
        int i = level - 2; // We're retrieving the next level's progression
        if (i < mLevelDefs.Length && i >= 0)
        {
            return mLevelDefs[i].requiredXP;
        }
        else
        {
            Debug.LogError("XPRequiredForLevel called with level " + level + ", but that data doesn't exist");
            return 1; // number doesn't matter, since we don't have any levels in the def yet - may as well fail safe to levelling up this time
        }
    }

    /// <summary>
    /// Process a levelup at the start of the next round. 
    /// </summary>
    public void DoLevelup(PlayerCurrentStats stats)
    {
        // This is read before the level is incremented, so the unlocks come from the definition of
        // the level being left.
        PlayerLevelDefinition currentLevelDef = GetObjectiveInfoForCurrentLevel(stats);
        
        for (int i = 0; i < currentLevelDef.mUnlocks.Length; i++)
        {
            // Undefined entries are placeholders and are not indexed into the unlock table.
            if (currentLevelDef.mUnlocks[i] != ItemID.Undefined)
            {
                // Every level-ups should correspond to a new item unlock, we should also set items to unlocked appropriately.
                stats.mUnlockedItems[(int)currentLevelDef.mUnlocks[i]] = true;
            }
        }

        //Increment the level
        SetPlayerStatLevel(stats, stats.Level + 1);
        stats.mPendingLevelup = false;
        CylelinAnalytics.SendLevelUp(stats.Level);
        // Newly granted items may replace assigned abilities, so the upgrade check follows the
        // unlocks.
        CheckUpgradeAbilities(stats);
        Platform.SetStat(LEVEL, stats.Level);
        NGUIManager.Instance().screen_Worlds.SetDirty(false, true);
    }
    
    public PlayerLevelDefinition GetLevelDef(PlayerCurrentStats stats, int level)
    {
        return mLevelDefs[level];
    }
    
    public void SetPlayerStatLevel(PlayerCurrentStats stats, int level)
    {
        stats.Level = level;
    }

    public long GetStat(PlayerCurrentStats stats, PlayerStatType type, bool mLifetimeTotal = true)
    {
        if (mLifetimeTotal)
            return stats.mStatsTotals[(int) type];
        return stats.mCurrentRoundStats[(int) type];
    }

    public int GetNumObjectivesForCurrentLevel(PlayerCurrentStats stats)
    {
        return GetCurrentObjectives(stats).Length; // default 3 always
    }

    /// <summary>
    /// Returns the objective dataset for current level.
    /// </summary>
    public PlayerLevelDefinition GetObjectiveInfoForCurrentLevel(PlayerCurrentStats stats)
    {
        {
            int idx = TierIndex(stats);

            if (!IsMaxLevel(stats))
            {
                // Index is Level - 1, so mLevelDefs needs one entry for every level below max.
                return mLevelDefs[idx];
            }
            else
            {
                return null; // No unlocks for the last level.
            }
        }
    }
    
    /// <summary>
    /// Converts the given stat amount into a human readable string.
    /// </summary>
    public static string GetObjectiveComparisonDesc(int val)
    {
        // The "n0" format adds group separators for the current culture and drops decimals.
        return val.ToString("n0") ?? "";
    }

    static string GetFormattedString(string key, params object[] values)
    {
        return string.Format(key, values);
    }
    

    public static string GetObjectiveTypeDescr(PlayerObjective obj)
    {
        // Counter objectives use the "_total" string key and others use "_round". Both are
        // formatted with the target value.
        return string.Format(obj.mIsCounterValue ? StringManager.GetString(obj.mType.ToString() + "_total") : StringManager.GetString(obj.mType.ToString() + "_round"), GetObjectiveComparisonDesc(obj.mValue));
    }

    public static string GetObjectiveDescription(PlayerObjective obj)
    {
        return GetObjectiveTypeDescr(obj);
    }

    public class StatValue
    {
        public string Key { get; set; }
        public long Value { get; set; }
    }

    int numStats;

    /// <summary>
    /// For the given objective, update the progress and completion state. 
    /// </summary>
    /// <param name="objIndex">Index into global objective pool</param>
    /// <param name="slotIndex">Index into current objectives</param>
    /// <param name="progress">Current progress towards objective. If the objective is completed, this will return -1.</param>
    public bool GetObjectiveProgress(PlayerCurrentStats stats, PlayerObjective obj, int objIndex, int slotIndex,
        out int progress, out bool bCompleted)
    {
        bCompleted = stats.mObjectiveStates[objIndex];
        if (bCompleted)
        {
            progress = -1;
            // Completed objectives report progress as -1.
            return true;
        }
        
        

        if (obj.mIsCounterValue)
        {
            if (stats.mCurrentObjectiveTotals == null)
            {
                Debug.Log("Objective totals borked");
                progress = 0;
                return false;
            }
            else
            {
                // Progress is narrowed to int and can wrap once the total is beyond int range.
                progress = (int)stats.mCurrentObjectiveTotals[slotIndex];
            }
        }
        else
        {
            progress = (int) stats.mCurrentRoundStats[(int) obj.mType];
        }

        return true;
    }

    public void ForceLevelUp(PlayerCurrentStats stats)
    {
        if (!IsMaxLevel(stats))
        {
            stats.Level += 1;
            AutoUnlockItemsFromLevel(stats);
            NGUIManager.Instance().screen_Worlds.SetDirty(false, true);
        }
    }

    public void ForceToLevelWithObjectives(PlayerCurrentStats stats, int level)
    {
        // while the stats aren't at the level we want them, just keep cycling through objectives -- this is a cheat/dev tool anyway, so doing it like this gives the exact state that would result from just playing the game
        while (stats.Level < level && !IsMaxLevel(stats))
        {
            // Each pass completes up to 3, 2 and 1 objectives in slots 0, 1 and 2. The loop ends
            // once the requested level or the maximum level is reached.
            CompleteSomeObjectives(stats, 0, 3, level);
            CompleteSomeObjectives(stats, 1, 2, level);
            CompleteSomeObjectives(stats, 2, 1, level);
        }

        Debug.Log("Complete! Level: " + stats.Level);
        SerializeStats(stats, true);
    }

    public void CompleteSomeObjectives(PlayerCurrentStats stats, int slotIdx, int numToComplete, int levelCap)
    {
        int[] objectives = GetCurrentObjectives(stats);
        int i = 0;
        // while: there is an objective at this slot, there are more objectives of this type to complete, and the level we want isn't reached yet
        while (objectives[slotIdx] != -1 && i < numToComplete && stats.Level < levelCap)
        {
            // The counter advances on every pass, including passes that skip an already completed
            // objective.
            i++;
            PlayerObjective o = GetObjective(objectives[slotIdx]);
            if (o != null && !ObjectiveIsComplete(stats, objectives[slotIdx]))
            {
                PlayerStatType t;
                int finishCount;
                t = o.mType;
                finishCount = o.mValue;

                UpdateStat(stats, t, finishCount);
                // Queued XP is committed right away and a pending level-up is applied at once,
                // instead of waiting for the end of the round.
                if (stats.mCurrentRoundPendingXP > 0)
                {
                    CommitXPAndCheckLevelUp(stats, stats.mCurrentRoundPendingXP);

                    if (stats.mPendingLevelup)
                    {
                        DoLevelup(stats);
                    }
                }

                AssignObjectiveForSlot(slotIdx, stats);
                // A new objective is assigned before the round is cleared, so the next pass starts
                // from zero round stats.
                ResetRound(stats);
            }
        }
    }

    public void ForceObjectiveFinish(PlayerCurrentStats stats, int index=-1)
    {
        int[] objectives = GetCurrentObjectives(stats);
        
        for (int i = 0; i < objectives.Length; i++)
        {
            PlayerObjective obj = GetObjective(objectives[i]);
            if (index == -1 || index == i)
            {
                if (obj != null && !ObjectiveIsComplete(stats, objectives[i]))
                {
                    PlayerStatType t;
                    int finishCount;
                    t = obj.mType;
                    finishCount = obj.mValue;
                    
                    Debug.Log("Forcing objective complete: " + i);
                    UpdateStat(stats, t, finishCount);
                    // Only the first incomplete matching objective is finished per call.
                    return;
                }
            }
        }
    }
}
#endregion
