/// <summary>
/// Which server a package's URL list (XmlAppServer) points at: the live one or the test one,
/// as a package has a live and a test bundle URL.
/// </summary>
public enum ServerType
{
	LIVE,
	TEST,
}
