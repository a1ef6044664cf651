/*
 * Defines the concrete commands. Each constructor sets the command name and queues its request
 * parameters, and each ProcessResponse copies response values into public fields when the command
 * has no error. AuthorizeCommand, LoginCommand and ServerCommand pass a null owner, so
 * RequestBatch.DispatchEvents does not deliver their results. UploadProfileCommand is built with a
 * callback that does receive its result.
 */
using System;
using System.Text;
using App.Globals;
using LightmapTransfer;

// ---------------------------------------------------------------------------
//
// this is the official list of provided commands
//
// ---------------------------------------------------------------------------

namespace Client.Network
{
public class AuthorizeCommand : ClientCommand
{
    public bool isNewAccount;
    public string accountName;
    public int credits;
    public string sessionToken;
    public AuthorizeCommand(string authentificationEdition, string language, string nickname, string password, string versionhash, int sessionid, int timestamp, string userId) : base(null, "authorize")
    {
        AddParameter("clientedition", authentificationEdition);
        AddParameter("language", language);
        AddParameter("nickname", nickname);
        AddParameter("password", password);
        AddParameter("versionhash", versionhash);
        AddParameter("sessionid", sessionid);
        AddParameter("timestamp", timestamp);
        AddParameter("installationid", Global.InstallationId);
        // Device info and the device hash are sent only when there is no session yet (session id
        // 0). Calls with an existing session id send only the installation id.
        if (sessionid == 0)
        {
            AddParameter("hardwareinfo", Global.DialogState.GetDeviceInfo());
            AddParameter("devicehash", Global.DialogState.GetDeviceId());
        }
        AddParameter("username", userId);
    }

    /// <summary>
    /// Same request as the password form, but sends fbid instead of nickname and password.
    /// </summary>
    public AuthorizeCommand(string authentificationEdition, string language, string fbId, string versionhash, int sessionid, int timestamp, string userId) : base(null, "authorize")
    {
        AddParameter("clientedition", authentificationEdition);
        AddParameter("language", language);
        AddParameter("fbid", fbId);
        AddParameter("versionhash", versionhash);
        AddParameter("sessionid", sessionid);
        AddParameter("timestamp", timestamp);
        AddParameter("installationid", Global.InstallationId);
        if (sessionid == 0)
        {
            AddParameter("hardwareinfo", Global.DialogState.GetDeviceInfo());
            AddParameter("devicehash", Global.DialogState.GetDeviceId());
        }
        AddParameter("username", userId);
    }
    
    public override bool ProcessResponse()
    {

        if (HasError() == false)
        {
            // Positional fields are read only when at least four values follow the two skipped
            // entries. For example, a GetResponseCount of 4 fills these four fields and skips the
            // profile. With fewer values, the fields keep their defaults and the method still
            // returns true.
            if(this.GetResponseCount() > 3)
            {
                int newSessionId;
                this.GetResponseValue(0, out newSessionId);
                // A first value that is zero or not a number gives false.
                this.isNewAccount = !(newSessionId == 0);
                
                this.GetResponseValue(1, out this.accountName);
                this.GetResponseValue(2, out this.sessionToken);
                this.GetResponseValue(3, out this.credits);
            }

			if(this.GetResponseCount() > 4)
			{
				this.GetResponseValue(4, out this.profileData);

                // The profile arrives Base64 encoded and is replaced by its UTF-8 text. Invalid
                // Base64 makes Convert.FromBase64String throw FormatException.
                byte[] tHashBuffer = System.Convert.FromBase64String(this.profileData);

                this.profileData = System.Text.Encoding.UTF8.GetString(tHashBuffer);
			}

            return true;
        }
        
        return false;
    }


    public string profileData;
}

public class LoginCommand : ClientCommand
{
    public string message;
    public string showAgb;
    public string nickname;
    public int    xmppId = -1;

    public LoginCommand(string tAuthentificationEdition_a,
                         string tLanguage_a,
                         string tNickName_a,
                         string tPassword_a,
                         string tVersionhash_a,
						 bool isDevModeActivated_a,
                         int InGamePhysicsVersion_a) : base(null, "login")
    {
        AddParameter("nick", tNickName_a);
        AddParameter("password", tPassword_a);
        // Sent as "1" or "0".
        AddParameter("developer", isDevModeActivated_a);
        AddParameter("versionhash", tVersionhash_a);
        AddParameter("language", tLanguage_a);
        AddParameter("edition", tAuthentificationEdition_a);
        AddParameter("installationid", Global.InstallationId);
        AddParameter("hardwareinfo", Global.DialogState.GetDeviceInfo());
        AddParameter("devicehash", Global.DialogState.GetDeviceId());
        AddParameter("physicsversion", InGamePhysicsVersion_a);
    }
    
    public override bool ProcessResponse()
    {
        if(this.HasError() == false)
        {
            // Values are looked up by name, so their order in the response does not matter. A
            // missing name leaves the matching string field empty, and a missing xmppid sets
            // xmppId to 0, replacing its -1 default.
            TryGetResponse("message", out message);
            TryGetResponse("showagb", out showAgb);
            TryGetResponse("nickname", out nickname);
            TryGetResponse("xmppid", out xmppId);
            return true;
        }

        return false;
    }
}

public partial class ServerCommand : ClientCommand
{
	/// <summary>
	/// Sends the command name "server" with no parameters and no owner.
	/// </summary>
	public ServerCommand() : base(null, "server")
	{
	}
}

public class UploadProfileCommand : ClientCommand
{
    public UploadProfileCommand(ServiceLocator aCallback, string aProfileName, byte[] aSerializedProfile) : base(aCallback, "uploadprofile")
    {
        AddParameter("name", aProfileName);
        // The profile bytes are sent as Base64. A null array makes Convert.ToBase64String throw
        // ArgumentNullException.
        AddParameter("data", System.Convert.ToBase64String(aSerializedProfile));
    }
    
    public override bool ProcessResponse()
    {
        // Succeeds exactly when no error code has been set.
        if (HasError() == true)
        {
            return false;
        }
		return true;
    }
}

}
