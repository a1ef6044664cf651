/// <summary>
/// The player properties kept on the server (getproperty/setproperty send their names in lower case).
/// </summary>
public enum Property
{
	APPEARANCE,
	CONTROLS
}
