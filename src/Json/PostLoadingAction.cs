namespace Json
{
	/// <summary>
	/// Work that AssetBundleManager runs once all requested bundles and scenes are loaded; returns whether it succeeded.
	/// </summary>
	public delegate bool PostLoadingAction();
}
