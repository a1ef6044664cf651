namespace LightmapTransfer
{
	/// <summary>
	/// The runtime flags of the build settings (Global.IsRuntimeFlagEnabled): each switches a debug, test or
	/// device behaviour on; the value is the flag's index in the settings.
	/// </summary>
	public enum AdConfig
	{
		Debug,
		LogDebug,
		LogToFile,
		DebugMenu,
		Cheats,
		TestMode,
		AdTestMode,
		Editor,
		Mobile,
		TouchInput,
		SmoothedInput,
		AboveBaseline,
		TimeBonus,
		UnlockAllTracks,
		RepeatAchievements,
		SimulateStreaming,
		IgnoreMissingFeatureMaps,
		EnableDebugReplayCam,
	}
}
