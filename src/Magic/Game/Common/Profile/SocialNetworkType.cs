namespace Magic.Game.Common.Profile
{
	/// <summary>
	/// Social network a profile is linked to (stored as an int in XmlPlayer.SocialNetworkType).
	/// </summary>
	public enum SocialNetworkType
	{
		NONE = -1,
		FACEBOOK = 2
	}
}
