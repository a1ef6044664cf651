namespace Client.Network
{
	/// <summary>
	/// One request to a server: started with a uri (and a body to post), finished with a response body or an error.
	/// </summary>
	public interface ISession
	{
		byte[] ResponseBody { get; }

		string Error { get; }

		int ErrorStatus { get; }

		bool Finished { get; }

		void Start(string uri, byte[] data);

		void Start(string uri);
	}
}
