/*
 * Uploads the parts of the current profile that are not yet saved online, then runs the caller's
 * action. SaveProfile optionally saves locally, then synchronizes. For a non-default profile it
 * queues one request for each part whose OnlineSaved flag is false: appearance settings, controls
 * and player location. If anything was queued, it keeps the action in PendingCallback and starts
 * the transfer as a child; otherwise the action runs at once. HandleMessage later receives that
 * transfer, marks the uploaded parts as saved online when it has stopped transferring, and then
 * calls and clears PendingCallback.
 */
using App.Commands;
using App.Flow;
using Configuration;
using LightmapTransfer;
using System;
using System.Collections.Generic;

namespace App.Achievements
{
    /// <summary>
    /// The preferences save state.
    /// </summary>
    public class ProfileSaver : ProfileSaverBase
    {
        /// <summary>
        /// Holds the caller's action between SaveProfile and the transfer's message; only one is
        /// kept, so a second queued save before the message replaces the first.
        /// </summary>
        protected Action PendingCallback;

        /// <summary>
        /// Saves the profile.
        /// </summary>
        /// <param name="action">The action to perform once the save has been commenced.</param>
        /// <param name="createProfile">if set to <c>true</c> the profile should be created (on the PC).</param>
        protected override void SaveProfile(Action action, bool createProfile = true)
        {
            if (createProfile)
            {
                SaveLocalProfile();
            }

            ServiceLocator.Get<ArchiveMessage>().Synchronize();
            Magic.Game.Common.Profile.XmlProfile xmlProfile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
            if (!xmlProfile.IsDefaultProfile)
            {
                StateNetworkTransfer transfer = ServiceLocator.Get<StateNetworkTransfer>();
                bool flag = false;
                if (xmlProfile.Settings.OnlineSaved == false)
                {
                    transfer.EnqueueCommand(new SetPropertyRequest(Property.APPEARANCE, xmlProfile.Settings.ToString()));
                    flag = true;
                }

                if (xmlProfile.Controls.OnlineSaved == false)
                {
                    transfer.EnqueueCommand(new SetPropertyRequest(Property.CONTROLS, xmlProfile.Controls.ToString()));
                    flag = true;
                }

                if (!xmlProfile.Player.OnlineSaved)
                {
                    transfer.EnqueueCommand(new SetLocationRequest(xmlProfile.Player.Location));
                    flag = true;
                }

                // Returning here defers the action; it runs from HandleMessage once the transfer
                // reports back.
                if (flag)
                {
                    PendingCallback = action;
                    transfer.isErrorMode = true;
                    AddChild(transfer);
                    return;
                }
            }

            // Reached for the default profile or when every part is already saved online, so the
            // action runs synchronously; a null action is allowed.
            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// Marks the profile parts as saved online once the network transfer has finished.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void HandleMessage(GameMessage message)
        {
            StateNetworkTransfer transfer = (object)message as StateNetworkTransfer;
            if (transfer != null)
            {
                SetLocationRequest locationRequest = transfer.FindCommand<SetLocationRequest>();
                if (locationRequest != null)
                {
                    Magic.Game.Common.Profile.XmlProfile xmlProfile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
                    // The location counts as saved only after the transfer has stopped
                    // transferring; a message that arrives earlier leaves the flag unchanged.
                    if (!transfer.IsTransferring)
                    {
                        xmlProfile.Player.OnlineSaved = true;
                    }
                }

                List<SetPropertyRequest> requests = transfer.FindCommands<SetPropertyRequest>();
                if (requests.Count > 0 && !transfer.IsTransferring)
                {
                    foreach (SetPropertyRequest request in requests)
                    {
                        Magic.Game.Common.Profile.XmlProfile xmlProfile2 = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
                        List<string> values = request.GetParameterValues();
                        // The first parameter value is matched against the lower-cased enum name,
                        // so Property.APPEARANCE matches "appearance" and Property.CONTROLS
                        // matches "controls".
                        if (values.Count > 0 && values[0].Equals(Property.APPEARANCE.ToString().ToLower()))
                        {
                            xmlProfile2.Settings.OnlineSaved = (OptionalValue<bool>)true;
                        }
                        else if (values.Count > 0 && values[0].Equals(Property.CONTROLS.ToString().ToLower()))
                        {
                            xmlProfile2.Controls.OnlineSaved = (OptionalValue<bool>)true;
                        }
                    }
                }

                // This runs on any transfer message, whether or not it is still transferring and
                // whether or not any requests were found.
                if (PendingCallback != null)
                {
                    PendingCallback();
                    PendingCallback = null;
                }
            }

            base.HandleMessage(message);
        }
    }
}
