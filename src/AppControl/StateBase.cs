using LightmapTransfer;

namespace AppControl
{
	/// <summary>
	/// A plain state of the application, for the tool screens such as the console.
	/// </summary>
	public class StateBase : ServiceLocator
	{
	}
}
