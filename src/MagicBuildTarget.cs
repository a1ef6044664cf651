/// <summary>
/// The player a package is built for (the values of the engine's build targets).
/// </summary>
public enum MagicBuildTarget
{
	DashboardWidget = 1,
	StandaloneOSXIntel = 4,
	StandaloneWindows = 5,
	WebPlayer = 6,
	WebPlayerStreamed = 7,
	Wii = 8,
	iPhone = 9,
	PS3 = 10,
	XBOX360 = 11,
	Android = 13,
	StandaloneLinux = 17,
	NaCl = 24,
}
