/*
 * Abstract root with no members, from which each message class shown here derives.
 */
namespace Client.Network
{
	public abstract class MessageBase
	{
		protected MessageBase()
		{
		}
	}
}
