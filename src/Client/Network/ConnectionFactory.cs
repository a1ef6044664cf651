/*
 * Creates the session object, always a new HttpRequest returned as an ISession.
 */
namespace Client.Network
{
	public class ConnectionFactory
	{
	    public static ISession Create()
	    {
	        return new HttpRequest();
	    }
	}
}
