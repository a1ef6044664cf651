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
    
        public override void OnMessage(GameMessage pMessage)
        {
            base.OnMessage(pMessage);
    
            StateNetworkTransfer loMessageResultCode = pMessage as StateNetworkTransfer;
    
            if (loMessageResultCode != null && !loMessageResultCode.IsTransferring())
            {
                RaceFinishedDuelState loStateGameFinished = am<RaceFinishedDuelState>();
    
                GetDuelRankingRequest loResultData = loMessageResultCode.FindCommand<GetDuelRankingRequest>();
    
                if (loResultData != null)
                {
                    loStateGameFinished.GlobalRankings = loResultData.FirstRankings;
                    loStateGameFinished.LocalRankings = loResultData.SecondRankings;
    
                    am<PublicDuelMenu>().SetRanking(loResultData.SecondRankings);
                }
    
                GetNumInvitationsRequest loFriendDuelMessage = loMessageResultCode.FindCommand<GetNumInvitationsRequest>();
    
                if (loFriendDuelMessage != null && loFriendDuelMessage.Count > am<FriendDuelMenu>().PendingChallenges)
                {
                    am<FriendDuelMenu>().PendingChallenges = loFriendDuelMessage.Count;
    
                    NotificationPopup.Notification lsNotification = new NotificationPopup.Notification();
    
                    lsNotification.Title = Localization.b("StateNotificationPopup.LabelTitle.DuelInvitation");
                    lsNotification.Description = Localization.b("StateNotificationPopup.TextDesc.DuelInvitation").Replace("%c%", loFriendDuelMessage.Count.ToString());
                    lsNotification.IconPath = Localization.b("StateNotificationPopup.IconPath.DuelInvitation");
    
                    am<NotificationPopup>().QueueNotification(lsNotification);
                }
    
                SendDuelRequest loFriendNewDuelMessage = loMessageResultCode.FindCommand<SendDuelRequest>();
    
                if(loFriendNewDuelMessage != null)
                {
                    am<RaceTrackController>().Replay.IsReady = loFriendNewDuelMessage.Succeeded;
    
                    this.a(am<RaceFinishedDuelState>());
                }
                else
                {
                    SendFriendDuelRequest loFriendResponseDuelMessage = loMessageResultCode.FindCommand<SendFriendDuelRequest>();
    
                    if (loFriendResponseDuelMessage != null)
                    {
                        am<RaceFinishedDuelState>().FriendDuelData = loFriendResponseDuelMessage.Response;
    
                        this.a(am<RaceFinishedDuelState>());
                    }
                    else
                    {
                        this.a(am<RaceFinishedDuelState>());
                    }
                }
            }
            else
            {
                am<DuelMenu>().SelectedRaceType = am<RaceTrackController>().GetRaceType();
                am<DuelMenu>().IsReady = false;
    
    		    am<ModeGameMenu>().SetActiveScreen(am<DuelMenu>());
    
                if (!am<LoadingStatus>().ap())
                {
                    am<LoadingState>().WaitUntilReady();
                }
            }
        }
    
        public override void OnEnter()
        {
            base.OnEnter();
    
            RaceTrackController loGameInfo = am<RaceTrackController>();
    
            SendRaceResults();
            this.aL<StateNetworkTransfer>();
    
            loGameInfo.SetProgressAndEndTime(0, 0.0f);
    
            loGameInfo.Ghosts.A((List<GetGhostCommand.GhostInfo>)null);
    
        }
    
        //------------------------------------------------------------
        // Internal methods
        //------------------------------------------------------------
    
        protected virtual void SendRaceResults()
        {
            RaceTrackController loGameInfo = am<RaceTrackController>();
    
            RaceGameData finishedTime = loGameInfo.World().b().Context;
    
            if (finishedTime.Credit == 0)
            {
                Global.LogErrorMessage("Credit in race data is 0", null);
            }
    
            DuelBase roGameData = loGameInfo.Replay;
    
            if (loGameInfo.GetRaceType() == RaceType.DUEL_PUBLIC && roGameData is DuelInfo)
            {
                DuelInfo duelInfo = roGameData as DuelInfo;
    
                String finishedTimeStr = "(" + duelInfo.Player.Key + "," + finishedTime.GetTotalTime() + ")";
    
                SendDuelRequest nGD = new SendDuelRequest(this, roGameData.Id, finishedTime.Credit, finishedTime.Serialize(), finishedTimeStr);
    
                am<StateNetworkTransfer>().EnqueueCommand(nGD);
    
                GetDuelRankingRequest nRGD = new GetDuelRankingRequest(this, loGameInfo.GetAdInterval(), GetDuelRankingRequest.RankingType.Default);
    
                am<StateNetworkTransfer>().EnqueueCommand(nRGD);
            }
            else
            {
                String finishedTimeStr = "(time_ms," + finishedTime.GetTotalTime() + ")";
    
                SendFriendDuelRequest lMessage = new SendFriendDuelRequest(this, roGameData.Id, finishedTime.Credit, finishedTime.Serialize(), finishedTimeStr, false);
    
                am<StateNetworkTransfer>().EnqueueCommand(lMessage);
            }
    
            GetNumInvitationsRequest loFriendDuelMessage = new GetNumInvitationsRequest(this);
    
            am<StateNetworkTransfer>().EnqueueCommand(loFriendDuelMessage);
        }
    }
}
