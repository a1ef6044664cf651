/*
 * Message that carries one boolean flag, set by its constructor.
 */
namespace Circuits
{
	public class FlagMessage : Client.Network.MessageBase
	{
		public bool Flag;

		public FlagMessage(bool flag)
		{
			Flag = flag;
		}
	}
}
