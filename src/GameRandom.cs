using System;

/// <summary>
/// After Init, the same seed and the same order of calls replay the same values. CallIndex counts
/// calls to both overloads.
/// </summary>
public static class GameRandom
{
	private static System.Random random = new System.Random();

	/// <summary>
	/// Gets the number of calls that have been made to Range.
	/// </summary>
	public static int CallIndex { get; private set; }

	/// <summary>
	/// Gets the random seed.
	/// </summary>
	public static int Seed { get; private set; }

	/// <summary>
	/// Initialize this instance with a seed.
	/// </summary>
	/// <param name="seed">Seed.</param>
	public static void Init(int seed)
	{
		Seed = seed;
		CallIndex = 0;

		random = new System.Random(seed);
	}

	///<summary>
	/// Returns a random floating-point number between min and max.
	/// </summary>
	/// <param name="min">The lowest possible value returned.</param>
	/// <param name="max">The largest possible value returned.</param>
	public static float Range(float min, float max)
	{
		CallIndex++;
		// NextDouble is in [0, 1), so min 2 and max 6 with 0.25 give 3.
		return min + (float)random.NextDouble() * (max - min);
	}

	/// <summary>
	/// Returns a random 32-bit number between min and max.
	/// </summary>
	/// <param name="min">The lowest possible value returned.</param>
	/// <param name="max">The largest possible value returned.</param>
	public static Int32 Range(Int32 min, Int32 max)
	{
		CallIndex++;
		// max is exclusive, so Range(0, 3) returns 0, 1 or 2.
		return random.Next(min, max);
	}
}
