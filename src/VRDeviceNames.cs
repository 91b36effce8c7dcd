/// <summary>
/// String constants naming VR device kinds, from None to PlayStationVR.
/// </summary>
public class VRDeviceNames
{
    public const string None = "None";
    public const string Unknown = "Unknown";
    public const string Oculus = "Oculus";
    public const string OpenVR = "OpenVR";
    public const string PlayStationVR = "PlayStationVR";
}
