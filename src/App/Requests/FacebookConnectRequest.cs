/*
 * Builds a "facebookconnect" command from an account id and name and keeps both on the request so
 * callers can read them back. Success means the response has no error.
 */
using Client.Network;

namespace App.Requests
{
	public class FacebookConnectRequest : ClientCommand
	{
		private string m_facebookId;

		private string m_facebookName;

		public FacebookConnectRequest(string fbid, string fbname) : base(null, "facebookconnect")
		{
			// Each value is stored before it is added as a parameter, so the getters return
			// exactly what was sent.
			string text = fbid;
			this.SetFacebookId(text);
            this.AddParameter("fbid", text);
            text = fbname;
            this.SetFacebookName(text);
            this.AddParameter("fbname", text);
        }

		public string GetFacebookId()
		{
			return this.m_facebookId;
		}

		private void SetFacebookId(string value)
		{
			this.m_facebookId = value;
		}

		public string GetFacebookName()
		{
			return this.m_facebookName;
		}

		private void SetFacebookName(string value)
		{
			this.m_facebookName = value;
		}

		public override bool ProcessResponse()
		{
			return !this.HasError();
		}
	}
}
