namespace AssetStreaming
{
	/// <summary>
	/// Broadcast by AssetBundleManager when every requested bundle is loaded and every post-loading action has run.
	/// </summary>
	public class ReadyState
	{
	}
}
