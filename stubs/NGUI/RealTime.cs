// A small replacement for the NGUI UI library: time that ignores the time scale.
using UnityEngine;

public class RealTime
{
	public static float time { get { return Time.realtimeSinceStartup; } }
}
