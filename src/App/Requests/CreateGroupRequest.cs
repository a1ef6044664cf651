/*
 * Sends a "creategroup" command with a group name. The server's group-exists error counts as
 * success: it sets a flag and clears the error code, so a new group and an existing group are both
 * usable.
 */
using System;
using System.Text;
using App.Globals;
using Client.Network;
using LightmapTransfer;

namespace App.Requests
{
	public class CreateGroupRequest : ClientCommand
	{
		public bool GroupAlreadyExists;

		public CreateGroupRequest(ServiceLocator requester, string groupname) : base(requester, "creategroup")
		{
			// Base64 of the UTF-8 bytes keeps every character of the name intact in a plain
			// parameter value; e.g. "ab" becomes "YWI=".
			string theParameter = Convert.ToBase64String(Encoding.UTF8.GetBytes(groupname));
			this.AddParameter("groupname", theParameter);
		}

		public override bool ProcessResponse()
		{
			if (this.HasError())
			{
                Global.LogInfo("error: " + this.GetErrorCode());
				if (this.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_GROUP_EXISTS)
				{
                    Global.LogInfo("set group exists");
					this.GroupAlreadyExists = true;
					this.SetErrorCode(ClientCommand.ErrorCodes.ERROR_OK);
					return true;
				}
				return false;
			}
			else
			{
				return true;
			}
		}
	}
}
