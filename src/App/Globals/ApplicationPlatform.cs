namespace App.Globals
{
	/// <summary>
	/// The kind of player the application runs in, the editor included.
	/// </summary>
	public enum ApplicationPlatform
	{
		EDITOR,
		STANDALONE,
		WEBPLAYER,
		MOBILE,
	}
}
