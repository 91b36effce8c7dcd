/*
 * Serializable spawn settings for one powerup prefab: frequency, stage range, required item unlock
 * and minimum spacing.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PowerupPrefabInfo
{
    public GameObject Prefab;
    public float mFrequency;
    public int mMinStage;
    public int mMaxStage = -1;
    public ItemID mRequiredItemUnlock;
    public float mMinDistanceBetween;
}
