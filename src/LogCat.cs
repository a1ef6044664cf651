/// <summary>
/// The categories of the log; each can be switched on and off (Global.SetCategoryEnabled, logcategories.txt).
/// </summary>
public enum LogCat
{
	none,
	DEFAULT,
	ACHIEVEMENTS,
	ASSET_REFCOUNTING,
	BUILD,
	DIGA,
	GUI,
	IN_APP_PURCHASE,
	NETWORK,
	NETWORK_RAW,
	PHYSICS,
	PLUGINS,
	STATE,
	STREAMING,
	TRACKING,
	TRACK_ACTIVATION,
	WEB,
}
