/*
 * Marker message type with no fields of its own, built on MessageBase.
 */
namespace Circuits
{
	public class EmptyMessage : Client.Network.MessageBase
	{
		public EmptyMessage()
		{
		}
	}
}
