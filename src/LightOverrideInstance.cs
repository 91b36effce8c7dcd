/// <summary>
/// Pairs a light override with a countdown that starts at the override's duration, and with its
/// current blend weight.
/// </summary>
public class LightOverrideInstance
{
	public LightOverride mOverride;

	public float mTimeLeft;

	public float mCurrentWeight;

	public LightOverrideInstance(LightOverride overrideParms)
	{
		mOverride = overrideParms;
		mTimeLeft = overrideParms.mDuration;
	}
}
