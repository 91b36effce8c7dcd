/// <summary>
/// The gameplay hints that HintManager can show.
/// </summary>
public enum HintType
{
	Steer,
	Jump,
	AvoidClouds
}
