/*
 * Abstract ClientCommand base that adds nothing; its constructor forwards both arguments.
 */
using Client.Network;
using LightmapTransfer;


namespace Circuits
{
	public abstract class ProtocolCommandBase : ClientCommand
	{
        protected ProtocolCommandBase (ServiceLocator ewVar, string str):base(ewVar, str){}
	}
}
