/*
 * Marker message type with no fields of its own, built on MessageBase.
 */
namespace Circuits
{
	public class BareMessage : Client.Network.MessageBase
	{
		public BareMessage()
		{
		}
	}
}
