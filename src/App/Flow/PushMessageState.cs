/*
 * Registers for push messages with the id from the game settings, then polls the push plugin on
 * each update for a reply made of a command and a value. A register or unregister reply compares
 * the token and its validity with the user config. If either changed, the config is saved, a
 * device registration is sent through the InventoryRequest state, and that state is pushed; its
 * message back advances this one. An unchanged token, or a general reply whose value is error,
 * advances at once. Each reply is cleared after reading, so it is handled only once.
 */
using App.Commands;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.User;
using System;
using System.Collections.Generic;

namespace App.Flow
{
	public class PushMessageState : ServiceLocator
	{
		private PushMessageBase pushMessages;

		/// <summary>
		/// Built lazily on the first reply and shared by all instances; maps the command string to
		/// a switch case number.
		/// </summary>
		private static Dictionary<string, int> commandIndex;
		
		public override void HandleMessage(GameMessage m)
		{
			base.HandleMessage(m);
			InventoryRequest request = m as InventoryRequest;
			if (request != null)
			{
				this.NextState();
			}
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
            XmlGameSettings xmlGameSettings = (XmlGameSettings)ServiceLocator.Get<TrackCatalog>().Settings;
            this.pushMessages = ServiceLocator.Get<PushMessageBase>();
			this.pushMessages.Register(xmlGameSettings.PushMessageId);
		}
        
		public override void OnUpdate()
		{
			base.OnUpdate();
            // pushMessages stays null until OnEnter has run, so no reply is polled before then.
            if (this.pushMessages != null && this.pushMessages.HasReturnValues())
            {
                // The first value is the command and the second its argument. A null or unknown
                // command matches no case but is still cleared below.
                string text = this.pushMessages.ReturnValues[0];
                if (text != null)
                {
                    int num;
                    if (PushMessageState.commandIndex == null)
                    {
                        PushMessageState.commandIndex = new Dictionary<string, int>(3)
                        {
                            {
                                "register",
                                0
                            },

                            {
                                "unregister",
                                1
                            },

                            {
                                "general",
                                2
                            }
                        };
                    }

                    if (PushMessageState.commandIndex.TryGetValue(text, out num))
                    {
                        switch (num)
                        {
                            case 0:
                                {
                                    string text2 = this.pushMessages.ReturnValues[1];
                                    this.UpdateToken(text2, true);
                                    break;
                                }
                            case 1:
                                {
                                    string text3 = this.pushMessages.ReturnValues[1];
                                    this.UpdateToken(text3, false);
                                    break;
                                }
                            case 2:
                                {
                                    if (this.pushMessages.ReturnValues[1] == "error")
                                    {
                                        this.NextState();
                                    }
                                    break;
                                }
                        }
                    }
                }
                this.pushMessages.ReturnValues = null;
            }
		}
		
		private void UpdateToken(string m, bool n)
		{
            XmlUserConfig xmlUserConfig = ServiceLocator.Get<UserConfigSection>().GetConfig();
			// True when the token or its validity differs; for example, unregister with the same
			// stored token but validity true still counts as a change.
			bool flag = !(xmlUserConfig.PushMessageToken.Equals(m) && xmlUserConfig.PushMessageTokenValid == n);
			if (flag)
			{
                Global.LogCategory(LogCat.PLUGINS, "StateInitPushMessage: token or tokenValid changed, updating token on server");
				xmlUserConfig.PushMessageToken = m;
				xmlUserConfig.PushMessageTokenValid = n;
                ServiceLocator.Get<UserConfigSection>().Save();
                TrackCatalog catalog = ServiceLocator.Get<TrackCatalog>();
                string id = catalog.Edition.Id;
				// An invalid token is sent as null, so an unregister sends no token at all.
				string token = (!n) ? null : m;
                ServiceLocator.Get<InventoryRequest>().Send(new RegisterInstallationDeviceRequest(this, id, xmlUserConfig.Language, token));
				// The pushed request state sends a message back, which HandleMessage uses to
				// advance this state.
				this.PushState<InventoryRequest>();
			}
			else
			{
				this.NextState();
			}
		}
	}
}
