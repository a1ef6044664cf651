/*
 * Marker message type with no fields of its own, built on MessageBase.
 */
namespace Client.Network
{
	public class PlainMessage : Client.Network.MessageBase
	{
		public PlainMessage()
		{
		}
	}
}
