/*
 * Sends a finished duel's results and routes on to the results screen. OnEnter enqueues the
 * network commands, pushes StateNetworkTransfer and resets the race progress and ghosts.
 * HandleMessage waits for a transfer message that is no longer transferring. It then copies
 * rankings, the invitation count and the duel outcome into the menus and RaceFinishedDuelState,
 * and changes to that state; any other message returns the player to the duel menu.
 */
namespace App.Controls
{
    using System;
    using System.Collections.Generic;
    using U = UnityEngine;
    using Magic.Game.Common;
    using Magic.Game.Common.User;
    using App.Globals;
    using App.Requests;
    using App.Flow;
    using App.Commands;
    using App.Replay;
    using AmbientAudio;
    using Configuration;
    using App.Achievements;
    using App.Registration;
    using LightmapTransfer;
    using Magic.Gui.Unity.Reader;
    using Magic.Gui.Unity.Controls;
    
    //---------------------------------------------------------------- RaceFinishedRouter class definition
    
    public class RaceFinishedRouter : ServiceLocator
    {
        public RaceFinishedRouter()
        {
        }
    
        //------------------------------------------------------------
        // Callbacks
        //------------------------------------------------------------
    
        public override void HandleMessage(GameMessage pMessage)
        {
            base.HandleMessage(pMessage);
    
            StateNetworkTransfer loMessageResultCode = pMessage as StateNetworkTransfer;
    
            // Only a finished transfer continues to the results; every other message, including a
            // transfer still running, takes the else branch to the duel menu.
            if (loMessageResultCode != null && !loMessageResultCode.IsTransferring)
            {
                RaceFinishedDuelState loStateGameFinished = Get<RaceFinishedDuelState>();
    
                GetDuelRankingRequest loResultData = loMessageResultCode.FindCommand<GetDuelRankingRequest>();
    
                if (loResultData != null)
                {
                    // FirstRankings becomes GlobalRankings and SecondRankings LocalRankings;
                    // RaceFinishedDuelState reads both at entry, so they are set before the state
                    // change.
                    loStateGameFinished.GlobalRankings = loResultData.FirstRankings;
                    loStateGameFinished.LocalRankings = loResultData.SecondRankings;
    
                    Get<PublicDuelMenu>().Ranking = loResultData.SecondRankings;
                }
    
                GetNumInvitationsRequest loFriendDuelMessage = loMessageResultCode.FindCommand<GetNumInvitationsRequest>();
    
                // Notifies only when the count grows: a stored 2 and a server 3 queue a notice for
                // 3 and store 3, while a later 3 stays silent.
                if (loFriendDuelMessage != null && loFriendDuelMessage.Count > Get<FriendDuelMenu>().PendingChallenges)
                {
                    Get<FriendDuelMenu>().PendingChallenges = loFriendDuelMessage.Count;
    
                    NotificationPopup.Notification lsNotification = new NotificationPopup.Notification();
    
                    lsNotification.Title = Localization.Get("StateNotificationPopup.LabelTitle.DuelInvitation");
                    lsNotification.Description = Localization.Get("StateNotificationPopup.TextDesc.DuelInvitation").Replace("%c%", loFriendDuelMessage.Count.ToString());
                    lsNotification.IconPath = Localization.Get("StateNotificationPopup.IconPath.DuelInvitation");
    
                    Get<NotificationPopup>().QueueNotification(lsNotification);
                }
    
                SendDuelRequest loFriendNewDuelMessage = loMessageResultCode.FindCommand<SendDuelRequest>();
    
                // A public duel's outcome is written to IsReady from the request's success, while
                // a friend duel's response is stored as FriendDuelData; each branch ends in the
                // same state change.
                if(loFriendNewDuelMessage != null)
                {
                    Get<RaceTrackController>().Replay.IsReady = loFriendNewDuelMessage.Succeeded;
    
                    this.ChangeState(Get<RaceFinishedDuelState>());
                }
                else
                {
                    SendFriendDuelRequest loFriendResponseDuelMessage = loMessageResultCode.FindCommand<SendFriendDuelRequest>();
    
                    if (loFriendResponseDuelMessage != null)
                    {
                        Get<RaceFinishedDuelState>().FriendDuelData = loFriendResponseDuelMessage.Response;
    
                        this.ChangeState(Get<RaceFinishedDuelState>());
                    }
                    else
                    {
                        this.ChangeState(Get<RaceFinishedDuelState>());
                    }
                }
            }
            else
            {
                // Same route as RaceFinishedDuelState.OpenModeMenu(false).
                Get<DuelMenu>().SelectedRaceType = Get<RaceTrackController>().GetRaceType();
                Get<DuelMenu>().IsReady = false;
    
    		    Get<ModeGameMenu>().SetActiveScreen(Get<DuelMenu>());
    
                if (!Get<LoadingStatus>().IsActive())
                {
                    Get<App.Registration.LoadingState>().WaitUntilReady();
                }
            }
        }
    
        public override void OnEnter()
        {
            base.OnEnter();
    
            RaceTrackController loGameInfo = Get<RaceTrackController>();
    
            // Results are read and serialized before SetProgressAndEndTime and the ghost reset
            // below.
            SendRaceResults();
            this.PushState<StateNetworkTransfer>();
    
            loGameInfo.SetProgressAndEndTime(0, 0.0f);
    
            loGameInfo.Ghosts.SetSkiers((List<GetGhostCommand.GhostInfo>)null);
    
        }
    
        //------------------------------------------------------------
        // Internal methods
        //------------------------------------------------------------
    
        protected virtual void SendRaceResults()
        {
            RaceTrackController loGameInfo = Get<RaceTrackController>();
    
            RaceGameData finishedTime = loGameInfo.World().FocusSkier.Context;
    
            if (finishedTime.Credit == 0)
            {
                // A zero credit is only logged; the results are still sent.
                Global.LogErrorMessage("Credit in race data is 0", null);
            }
    
            DuelBase roGameData = loGameInfo.Replay;
    
            // Only a public duel whose replay is a DuelInfo uses the public requests; everything
            // else is sent as a friend duel response.
            if (loGameInfo.GetRaceType() == RaceType.DUEL_PUBLIC && roGameData is DuelInfo)
            {
                DuelInfo duelInfo = roGameData as DuelInfo;
    
                // The tag pairs the player's key with the total time, so key 7 and 59.75 give
                // "(7,59.75)".
                String finishedTimeStr = "(" + duelInfo.Player.Key + "," + finishedTime.GetTotalTime() + ")";
    
                SendDuelRequest nGD = new SendDuelRequest(this, roGameData.Id, finishedTime.Credit, finishedTime.Serialize(), finishedTimeStr);
    
                Get<StateNetworkTransfer>().EnqueueCommand(nGD);
    
                // The ranking is requested in the same transfer, so HandleMessage finds it next to
                // the result.
                GetDuelRankingRequest nRGD = new GetDuelRankingRequest(this, loGameInfo.GetAdInterval(), GetDuelRankingRequest.RankingType.Default);
    
                Get<StateNetworkTransfer>().EnqueueCommand(nRGD);
            }
            else
            {
                String finishedTimeStr = "(time_ms," + finishedTime.GetTotalTime() + ")";
    
                SendFriendDuelRequest lMessage = new SendFriendDuelRequest(this, roGameData.Id, finishedTime.Credit, finishedTime.Serialize(), finishedTimeStr, false);
    
                Get<StateNetworkTransfer>().EnqueueCommand(lMessage);
            }
    
            // The invitation count is requested for every race type.
            GetNumInvitationsRequest loFriendDuelMessage = new GetNumInvitationsRequest(this);
    
            Get<StateNetworkTransfer>().EnqueueCommand(loFriendDuelMessage);
        }
    }
}
