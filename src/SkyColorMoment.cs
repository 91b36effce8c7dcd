/*
 * One serializable sky keyframe, holding a sky color and a sunset color tied to a time value.
 */
using System;

[Serializable]
public class SkyColorMoment
{
	public ColorSerialized mSkyColor = new ColorSerialized(127, 127, 127, 255);

	public ColorSerialized mSunsetColor = new ColorSerialized(0, 0, 0, 0);

	public float mTime;
}
