/*
 * Static helpers for editing chunk spawn patterns on a square subgrid whose side is
 * WorldSpawnManager.mChunkSubgridSubdivisions. A cell is addressed either by row and column or by
 * the flat index row * side + col. AddObjectToPattern inserts so that a pattern's spawnObjects
 * list keeps ascending gridIdx order, and FindRowStartIdx depends on that order. The footprint
 * helpers test and mark byte arrays with the same flat layout. The difficulty helpers map between
 * building counts in the 30 to 75 range and a 1 to 100 difficulty scale.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpawnPatternUtils : MonoBehaviour {

	// world gen params
	public static int	minBuildingCount	= 30;
	public static int	maxBuildingCount	= 75;

	public static int	maxComplexity		= 100;
	

	/// <summary>
	/// With these defaults GetSubdivSize returns 960 / 64 = 15 world units per cell.
	/// </summary>
	public static float mGridSize	= 960.0f;
	public static float mGridSubdivisions = 64.0f;
	public static float GetSubdivSize()
	{
		return mGridSize / mGridSubdivisions;
	}

	public static int GetSpaceIndex( int row, int col )
	{
		int subgridSubdivs = WorldSpawnManager.mChunkSubgridSubdivisions;

		///NOTE:
		/// we explicitly DON'T use mod math here, because we want to avoid wrapping
		/// now that we are testing for occupied spaces past the end of the chunk subgrid
		/// 
		return row * subgridSubdivs + col;
	}

	public static void GetSpaceRowCol( int spaceIndex, out int row, out int col )
	{
		int subgridSubdivs = WorldSpawnManager.mChunkSubgridSubdivisions;
		// Inverse of GetSpaceIndex for in-range cells: with a side of 16, index 35 yields row 2,
		// col 3.
		row		= spaceIndex / subgridSubdivs;
		col		= spaceIndex % subgridSubdivs;
	}

	private static ushort FindInsertIndex( ChunkSpawnPattern p, int gridIndex )
	{
		var list = p.spawnObjects;
		int count = list.Count;
		
		// Walks back from the end past every entry whose gridIdx is at least gridIndex, so the
		// result is the slot just after the last smaller entry. For gridIdx values 3, 7, 9,
		// inserting 8 returns 2, and inserting 7 returns 1, which places it ahead of the existing
		// 7.
		for( int i = list.Count-1; i >= 0; i-- )
		{
			// early out if we are less than
			if( list[i].gridIdx < gridIndex )
			{
				break;
			}
			count--;
		}

		// if we're greater than, put us at the end
		return (ushort)count;
	}

	public static void AddObjectToPattern( ChunkSpawnPattern p, int gridIdx, int objectValue = 0, string eventID = "" )
	{
		ushort insertIndex	= FindInsertIndex( p, gridIdx );
		WorldObj newObj		= new WorldObj( gridIdx, objectValue );
		p.spawnObjects.Insert( insertIndex, newObj );
	}

	public static void RemoveObjectFromPattern( ChunkSpawnPattern p, WorldObj objToRemove )
	{
		p.spawnObjects.Remove( objToRemove );
	}

	public static void RemoveObjectFromPatternAtIdx( ChunkSpawnPattern p, int gridIdx )
	{
		for( var i = 0; i < p.spawnObjects.Count; i++ )
		{
			if( gridIdx == p.spawnObjects[i].gridIdx )
			{
				// Only the first entry with that grid index is removed.
				p.spawnObjects.RemoveAt( i );
				return;
			}
		}
	}

	public static int GetObjectIndexAtGridIndex( ChunkSpawnPattern p, int gridIndex )
	{
		for( var i = 0; i < p.spawnObjects.Count; i++ )
		{
			if( gridIndex == p.spawnObjects[i].gridIdx )
			{
				return i;
			}
		}
		return -1;
	}
	// returns first occurance of a row
	public static int FindRowStartIdx( ChunkSpawnPattern p, int row )
	{
		int minRow = GetSpaceIndex( row, 0 );
		int maxRow = GetSpaceIndex( row, WorldSpawnManager.mChunkSubgridSubdivisions-1 );

		for( var i = 0; i < p.spawnObjects.Count; i++ )
		{
			int index = p.spawnObjects[i].gridIdx;

			// Because entries are sorted by gridIdx, reaching an index past the row's last cell
			// means the row has no entries.
			if( index > maxRow )
			{
				return -1;
			}
			else if( index >= minRow )
			{
				return i;
			}
		}
		return -1;
	}

	public static void CalculatePatternMetadata( SpawnPatternCollection patterns, WorldDefinition world )
	{
		int classCount = world.ObjectDefinitions.Count;
		int patternIdx = 0;

		foreach( var pattern in patterns.mPatterns )
		{
			// Counts are rebuilt from scratch for each pattern and sized to the current number of
			// object definitions.
			pattern.mClassCounts = new int[ classCount ];
			foreach( var spawn in pattern.spawnObjects )
			{
				if( spawn.classIdx > world.ObjectDefinitions.Count-1 )
				{
					Debug.LogWarning("Object in pattern " + patternIdx + " has object index out of range: " + spawn.classIdx );
					continue;
				}
				if( world.ObjectDefinitions[spawn.classIdx].prefab == null )
				{
					Debug.LogWarning("Patterns reference object with null prefab! Index: " + spawn.classIdx + ". ID: " + world.ObjectDefinitions[ spawn.classIdx ].id ); 
					continue;
				}
				if( spawn.classIdx < classCount )
				{ 
					// Disabled entries stay in the pattern but are not counted.
					if( !spawn.disabled )
					{
						pattern.mClassCounts[ spawn.classIdx ]++;
					}
				}
				else
				{
					Debug.LogWarning("Error, pattern index " + patternIdx + " has invalid building class: " + spawn.classIdx + " at grid position " + spawn.gridIdx );
				}
			}

			patternIdx++;
		}
	}

	public static void PlaceBuildingFootprint( byte[] footprintSpaces, int rootRow, int rootCol, GridPoint[] spacesToPlace, byte valueToSet = 1 )
	{
		int len = spacesToPlace.Length;
		for( int i = 0; i < len; i++ )
		{
			int row = spacesToPlace[i].row+rootRow;
			int col = spacesToPlace[i].col+rootCol;

			// Only the flattened index is range-checked, so an offset column beyond the grid edge
			// writes into the adjacent row's cell, whereas CheckBuildingFootprintForSpace rejects
			// each row or column outside the grid.
			int footprintIdx = (row*WorldSpawnManager.mChunkSubgridSubdivisions)+col;
			
			if( footprintIdx >= 0 && footprintIdx < footprintSpaces.Length )
			{
				footprintSpaces[footprintIdx] = valueToSet;
			}
		}
	}

	public static int CalcNumBuildingsForDifficulty( float difficulty )
	{
		// Maps difficulty 0 to 100 linearly onto 30 to 75 buildings, then truncates and clamps:
		// difficulty 50 gives 30 + 50 * 45 / 100 = 52.5, so 52.
		return Mathf.Clamp( (int)(minBuildingCount + (difficulty*(maxBuildingCount-minBuildingCount) / 100.0f)), minBuildingCount, maxBuildingCount );
	}

	public static int CalcPatternDefaultDifficulty( ChunkSpawnPattern p )
	{ 
		int buildingCount = p.spawnObjects.Count;
		// Integer inverse of the building-count map, clamped to 1..100: 50 objects give 100 * 20 /
		// 45 = 44, and 30 or fewer give 1.
		int difficulty =  Mathf.Clamp( 100 * ( buildingCount-minBuildingCount ) / ( maxBuildingCount-minBuildingCount ), 1, 100 ); 
		return difficulty;
	}

	public static ChunkSpawnPattern GetNewSpawnPattern()
	{
		var newPattern				= new ChunkSpawnPattern();

		return newPattern;
	}

	public static bool IsSpaceTaken( int rootRow, int rootCol, ChunkSpawnPattern pattern )
	{
		// Matches only the root cell; other cells covered by a building's footprint are not
		// checked.
		int spaceIndex = GetSpaceIndex( rootRow, rootCol );
		
		for( int i = 0; i < pattern.spawnObjects.Count; i++ )
		{
			if( pattern.spawnObjects[i].gridIdx == spaceIndex )
			{
				return true;
			}
		}
		return false;
	}
	
	// NOTE: the "Footprint" parameter contains general per-subgrid "footprint" data, that we compare against
	//NOTE: this doesn't do grid quantization
	public static bool CheckBuildingFootprintForSpace( byte[] existingFootprint, int rootRow, int rootCol, GridPoint[] spacesToCheck )
	{
		int len = spacesToCheck.Length;
		int dim = WorldSpawnManager.mChunkSubgridSubdivisions;
		for( int i = 0; i < len; i++ )
		{
			int row = spacesToCheck[i].row+rootRow;
			int col = spacesToCheck[i].col+rootCol;

			// Any footprint cell outside the grid fails the whole check, and so does any cell
			// holding a nonzero byte.
			if( row < 0 || row >= dim || col < 0 || col >= dim )
			{
				return false;
			}
			int footprintIdx = (row*dim)+col;

			if( existingFootprint[footprintIdx] != 0 )
			{
				return false;
			}
		}
		return true;
	}

	public static void UpdateBuildingState( int classIdx, int gridIdx, ChunkSpawnPattern pattern, bool delete, WorldDefinition world )
	{
		// if we're deleting...

		int row, col;
		GetSpaceRowCol( gridIdx, out row, out col );

		// Deleting removes by grid index regardless of classIdx, and adding inserts a new entry
		// even if that cell is already occupied.
		if( delete )
		{
			SpawnPatternUtils.RemoveObjectFromPatternAtIdx( pattern, gridIdx );
		}
		else
		{
			SpawnPatternUtils.AddObjectToPattern( pattern, gridIdx, classIdx );
		}
	}
}
