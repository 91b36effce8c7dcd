/*
 * Serializable prefab record with allowed rotations and occupied grid cells, defaulting to the
 * origin cell.
 */
using System;
using UnityEngine;

[System.Serializable]
public class BuildingPrefabInfo
{
    public GameObject Prefab;
    public int[] mAllowedRotations;
    public GridPoint[] mSpacesToOccupy = new GridPoint[1] { new GridPoint(0, 0) };
}
