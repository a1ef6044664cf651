namespace Client.Network
{
	public enum ConnectionState
	{
		DISCONNECTED,
		CONNECTING,
		CONNECTED
	}
}
