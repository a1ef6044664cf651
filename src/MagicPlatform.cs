/// <summary>
/// The kind of device the game runs on.
/// </summary>
public enum MagicPlatform
{
	STANDALONE,
	WEBPLAYER,
	MOBILE,
}
