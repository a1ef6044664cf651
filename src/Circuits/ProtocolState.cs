namespace Circuits
{
	public enum ProtocolState
	{
		IDLE,
		CONNECTING,
		CONNECTING2,
		CONNECTED,
		RETRYABLE
	}
}
