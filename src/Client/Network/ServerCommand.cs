namespace Client.Network
{
	/// <summary>
	/// A command that the server pushes (MmxProtocol decodes its values into the command).
	/// </summary>
	public partial class ServerCommand
	{
		public override bool ProcessResponse()
		{
			return !HasError();
		}
	}
}
