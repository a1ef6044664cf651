namespace App.Flow
{
	/// <summary>
	/// Which buttons the OnlinePanel shows.
	/// </summary>
	public enum OnlinePanelMode
	{
		None,
		OkOnly,
		CancelOnly,
		OkCancel
	}
}
