using System;
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics.Contracts;

public class GameUtilities : MonoBehaviour {


	/// <summary>
	/// Shifts UTC back six hours so the day rolls over at 06:00 UTC. For example, 05:00 UTC on a
	/// given day still counts as the previous day.
	/// </summary>
	public static void CalculateGenericDateInfo(out int dateCode, out TimeSpan timeRemaining, out DateTime globalDateTime, out DateTime resetDateTime) {

		// figure out new date as of 6 hours ago so that the date doesn't change till 6am

		globalDateTime = DateTime.UtcNow.AddHours( -6 );

		// dateCode is the number of whole days since 1970-01-01 of the shifted time, so it changes
		// once per period.
		TimeSpan span = globalDateTime - new DateTime( 1970, 1, 1 );
		dateCode = span.Days;

		//Time remaining for the current period.
		timeRemaining = globalDateTime.Date.AddDays( 1 ) - globalDateTime;

		//Date and time at which the next period will begin
		resetDateTime = globalDateTime + timeRemaining;
	}

	public static void SaveDefaultTexture( string filePath ) {
	}

	/// <summary>
	/// Returns false with a message for an empty name, a name containing '.', '\\' or '/', or one
	/// that matches an existing world .xml file.
	/// </summary>
	public static bool ValidateFileName( string filename, out string error ) {

		if ( filename == null || filename == "" ) {
			error = "Must choose a file name.";
			return false;
		}

		// prevent dopey dots and stuff
		if ( filename.IndexOfAny( new char[3]{'.', '\\', '/' } ) != -1 ) {
			error = "Invalid Characters!";
			return false;
		}

		//Check if another world by that name exists
		if ( File.Exists( Path.Combine( GameState.USER_DEFAULT_WORLD_DIR, filename + ".xml" ) ) ) {
			error = "a file with that name already exists. Please pick another name:";
			return false;
		}

		error = "";
		return true;

	}
    /// <summary>
    /// With no GameState, every world is treated as unlocked.
    /// </summary>
    public static bool WorldIsUnlocked(WorldInfo world)
    {
        GameState instance = GameState.Instance();
        if (instance == null)
            return true;

        // custom worlds are always unlocked. This all just looks at built in worlds.
        if (!world.IsBuiltInWorld())
            return true;

        // A built-in world with no required item is open; otherwise it depends on the player's
        // stats.
        return world.requiredItemID == ItemID.Undefined || instance.mStatsLogic.IsItemUnlocked(instance.mStats, world.requiredItemID);
    }
    /// <summary>
    /// Maps number into the inclusive range [lowerBound, uppperBound]. For example, Wrap(-1,0,4)
    /// gives 4 and Wrap(7,0,4) gives 2.
    /// </summary>
    public static int Wrap( int number, int lowerBound, int uppperBound ) {
		int range = uppperBound - lowerBound + 1;

		// Lifts a value below the range by whole ranges so the modulo below works on a
		// non-negative number.
		if ( number < lowerBound ) {
			number += range * ( ( lowerBound - number ) / range + 1 );
		}
		return lowerBound + ( number - lowerBound ) % range;
	}

	public static double Max( double a, double b ) {
		if ( a > b ) {
			return a;
		} else {
			return b;
		}
	}



}
