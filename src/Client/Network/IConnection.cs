using LightmapTransfer;

namespace Client.Network
{
	/// <summary>
	/// A transport that a protocol handler sends its packets through and reads the answers from.
	/// </summary>
	public interface IConnection
	{
		ConnectionState State { get; }

		ServiceLocator GetOwner();

		void Connect(string url, int port, bool secure, object userData, object context);

		void SendBinary(byte[] payload);

		byte[] TryReceive();

		bool Update();

		void ResetRequest();

		void Cancel();

		void Release();
	}
}
