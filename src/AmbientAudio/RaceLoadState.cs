/*
 * On entry, queues the finished race's result together with ranking, ghost, new-game, invitation
 * and server-time requests on the shared StateNetworkTransfer, then pushes that state to send
 * them. When the transfer reports back through HandleMessage, each response found in it is applied
 * to the track controller, finished screen, duel menu, notification popup or economy, and the
 * state moves to the finished screen. Any other message, or a transfer still in progress, sends
 * the flow back to the race start menu. SendRaceData chooses which requests to queue based on the
 * race type and the user's ghost settings.
 */
using App.Achievements;
using App.Commands;
using App.Controls;
using App.Flow;
using App.Globals;
using App.Registration;
using App.Requests;
using Client.Network;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.User;

namespace AmbientAudio
{
	public class RaceLoadState : ServiceLocator
	{
		public RaceLoadState()
		{
		}

        public override void HandleMessage(GameMessage message)
        {
            base.HandleMessage(message);

            StateNetworkTransfer mTransfer = message as StateNetworkTransfer;
            // Results are read only once the transfer has stopped. Each response type is looked up
            // separately and skipped when absent.
            if (mTransfer != null && !mTransfer.IsTransferring)
            {
                RaceTrackController mTrack = ServiceLocator.Get<RaceTrackController>();
                RaceFinishedScreen mFinishedScreen = ServiceLocator.Get<RaceFinishedScreen>();

                // Get received results from server
                ServiceLocator.Get<AchievementManager>().OnCommandCompleted(mTransfer);

                // DuelInvitation
                GetNumInvitationsRequest mInvitations = mTransfer.FindCommand<GetNumInvitationsRequest>();
                if (mInvitations != null)
                {
                    // Trigger Duel Invitation notification - do not check user config!
                    if (mInvitations.Count > ServiceLocator.Get<FriendDuelMenu>().PendingChallenges)
                    {
                        ServiceLocator.Get<FriendDuelMenu>().PendingChallenges = mInvitations.Count;
                        NotificationPopup.Notification data = new NotificationPopup.Notification();
                        data.Title = Localization.Get("StateNotificationPopup.LabelTitle.DuelInvitation");
                        data.Description = Localization.Get("StateNotificationPopup.TextDesc.DuelInvitation");
                        data.Description = data.Description.Replace("%c%", mInvitations.Count.ToString());
                        data.IconPath = Localization.Get("StateNotificationPopup.IconPath.DuelInvitation");

                        ServiceLocator.Get<NotificationPopup>().QueueNotification(data);
                    }
                }

                // ServerTimestampSending
                ServerTimeRequest mServerTime = mTransfer.FindCommand<ServerTimeRequest>();
                if (mServerTime != null)
                {
                    // Calculate server<->client time difference
                    long locTimeUtc = (System.DateTime.Now.Ticks - mServerTime.ServerTime.Ticks) / 10000L;
                    ServiceLocator.Get<SkiEconomy>().SetServerTimeDiff(locTimeUtc);
                }

                GetRankingCommand mRanking = mTransfer.FindCommand<GetRankingCommand>();
                if (mRanking != null)
                {
                    mFinishedScreen.FriendRanking = mRanking.Results;
                    mFinishedScreen.OnlineRanking = mRanking.TournamentResults;
                }

                // Every ghost response is queued. When there are several, StartMode ends up as the
                // Opponent of the last one.
                foreach (var ghostCommand in mTransfer.FindCommands<GetGhostCommand>())
                {
                    mTrack.Ghosts.QueueSkier(ghostCommand.Ghost);
                    mTrack.StartMode = ghostCommand.Opponent;
                }

                GetMultiGhostsCommand mMultiGhosts = mTransfer.FindCommand<GetMultiGhostsCommand>();
                if (mMultiGhosts != null)
                {
                    // Replaces the pending ghost set with the server's list; StartMode comes from
                    // its Leader.
                    mTrack.Ghosts.SetPendingSkiers(mMultiGhosts.Ghosts);
                    mTrack.StartMode = mMultiGhosts.Leader;
                }

                NewGameRequest mNewGame = mTransfer.FindCommand<NewGameRequest>();
                if (mNewGame != null)
                {
                    // Overwrites the zeros set in OnEnter with the server's balance and seconds.
                    mTrack.SetProgressAndEndTime(mNewGame.Balance, mNewGame.Seconds);
                }

                SendGameRequest mReward = mTransfer.FindCommand<SendGameRequest>();
                if (mReward != null)
                {
                    // The reward fields are copied onto the finished screen before the transition,
                    // so they are present when it shows. Without a SendGameRequest response, the
                    // screen is shown with whatever values it already held.
                    mFinishedScreen.BonusCode = mReward.GameId;
                    mFinishedScreen.PendingMessages = mReward.Extras;
                    mFinishedScreen.PostMessage = mReward.Note;
                    mFinishedScreen.TrackIds = mReward.Checkpoints;
                    mFinishedScreen.PlayerIds = mReward.Sectors;

					// Transition with user reward display
					ChangeState(mFinishedScreen);
                }
                else
                {
					ChangeState(mFinishedScreen);
				}
            }
            else
            {
                // Reached for any message that is not a finished transfer.
                ChangeState(ServiceLocator.Get<RaceStartMenuState>());
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            RaceTrackController mTrack = ServiceLocator.Get<RaceTrackController>();

            // The requests are queued first; the transfer state that carries them is pushed
            // afterwards.
            SendRaceData();

            PushState<StateNetworkTransfer>();

            // Clears the progress, end time and pending ghosts so that values from an earlier race
            // are not used until the responses set them again in HandleMessage.
            mTrack.SetProgressAndEndTime(0, 0f);

            mTrack.Ghosts.SetPendingSkiers(null);
        }

        protected virtual void SendRaceData()
        {
            RaceTrackController mTrack = ServiceLocator.Get<RaceTrackController>();
            // The finished race data is taken from the world's focus skier.
            RaceGameData mDone = mTrack.World().FocusSkier.Context;

            // A zero credit is only logged; the result is still sent.
            if (mDone.Credit == 0)
            {
                Global.LogErrorMessage("Credit in race data is 0", null);
            }

            SendGameRequest.GameResultData mRewardData = default(SendGameRequest.GameResultData);
            mRewardData.Credit = mDone.Credit;
            mRewardData.Data = mDone.Serialize();
            // The bonus of 3600000 is added only when the mode is not time attack and the
            // TimeBonus runtime flag is on. For example, a total of 95000 becomes 3695000.
            int mOfflineTimeBonus = mTrack.GameMode == GameMode.MINIMODE_TIMEATTACK || !Global.IsRuntimeFlagEnabled(AdConfig.TimeBonus) ? 0 : 3600000;
            mRewardData.Time = mDone.GetTotalTime() + mOfflineTimeBonus;

            XmlGameEdition mGameEdition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
            XmlGameUserConfig mGameUserConfig = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
            // Uses the Friends ranking when the edition defines any locations, and Default
            // otherwise.
            GetRankingCommand.RankingType mTrigger = mGameEdition.Locations.Length > 0 ? GetRankingCommand.RankingType.Friends : GetRankingCommand.RankingType.Default;

            // Pending achievement commands and the invitation-count request travel in the same
            // transfer as the race result.
            ClientCommand mBestResult = ServiceLocator.Get<AchievementManager>().CreateSendCommand();
            if (mBestResult != null)
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(mBestResult);
            }
            System.Collections.Generic.List<ClientCommand> mHighscoreResults = ServiceLocator.Get<AchievementManager>().CreateCommands();
            if (mHighscoreResults.Count > 0)
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommands(mHighscoreResults);
            }
            ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetNumInvitationsRequest(this));

            // Private tournaments submit through SetPrivateTournamentBestTimeRequest with the car
            // index. Every other race type uses SendGameRequest, which HandleMessage later reads
            // for the reward fields.
            if (mTrack.GetRaceType() == RaceType.PRIVATETOURNAMENT)
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new SetPrivateTournamentBestTimeRequest(null, mRewardData, mTrack.CarIndex));
            }
            else
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new SendGameRequest((ServiceLocator)null, mRewardData));
            }

            // Qualifying requests are keyed by PlayerIndex, weather and game mode, while the
            // tournament branch below uses CarIndex and the private flag. Other race types get no
            // ranking, new-game, ghost or server-time requests.
            if (mTrack.GetRaceType() == RaceType.QUALIFYING)
            {
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetRankingCommand((ServiceLocator)null, mTrack.PlayerIndex, (int)mTrack.Weather, mTrack.GetAdInterval(), mTrack.GameMode, mTrigger));
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new NewGameRequest((ServiceLocator)null, mTrack.PlayerIndex, (int)mTrack.Weather, mTrack.GameMode));

                if (mGameUserConfig.MultiGhost)
                {
                    // Manual multi-ghost mode requests each saved qualifying ghost by name, one
                    // command per ghost. Automatic mode asks for one set bounded by MaxSkiers,
                    // MaxTrailPoints and WarmupFrames.
                    if (mGameUserConfig.MultiModeManual)
                    {
                        var mRGs = mGameUserConfig.MultiGhosts.FindAll(delegate(XmlReplayGhost ghost) { return ghost.GhostType == RaceSession.GhostType.QUALIFYING; });
                        foreach (var mRG in mRGs)
                        {
                                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetGhostCommand((ServiceLocator)null, GetGhostCommand.GhostModes.NAME, mRG.Name, mTrack.PlayerIndex, (int)mTrack.Weather, mTrack.GameMode));
                        }
                    }
                    else
                    {
                        ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetMultiGhostsCommand((ServiceLocator)null, mTrack.PlayerIndex, (int)mTrack.Weather, mTrack.MaxSkiers, mTrack.MaxTrailPoints, mTrack.WarmupFrames, mTrack.GameMode));
                    }
                }
                else
                {
                    // Without multi-ghost, a single ghost is requested using the track's GhostMode
                    // and GhostParam.
                    ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetGhostCommand((ServiceLocator)null, mTrack.GhostMode, mTrack.GhostParam, mTrack.PlayerIndex, (int)mTrack.Weather, mTrack.GameMode));
                }

                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new ServerTimeRequest(null));
            }
            else if (mTrack.GetRaceType() == RaceType.TOURNAMENT || mTrack.GetRaceType() == RaceType.PRIVATETOURNAMENT)
            {
                bool mPrivateTournament = (mTrack.GetRaceType() == RaceType.PRIVATETOURNAMENT);

                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetRankingCommand((ServiceLocator)null, mTrack.CarIndex, mTrack.GetAdInterval(), mTrigger));
                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new NewGameRequest((ServiceLocator)null, mTrack.CarIndex, mPrivateTournament));

                if (mGameUserConfig.MultiGhost)
                {
                    if (mGameUserConfig.MultiModeManual)
                    {
                        // Only saved ghosts whose type matches private or public tournament are
                        // requested.
                        var mRGs = mGameUserConfig.MultiGhosts.FindAll(delegate(XmlReplayGhost ghost) { return ghost.GhostType == (mPrivateTournament ? RaceSession.GhostType.PRIVATETOURNAMENT : RaceSession.GhostType.TOURNAMENT); });
                        foreach (var mRG in mRGs)
                        {
                             ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetGhostCommand((ServiceLocator)null, GetGhostCommand.GhostModes.NAME,  mRG.Name, mTrack.CarIndex, mPrivateTournament));
                        }
                    }
                    else
                    {
                         ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetMultiGhostsCommand((ServiceLocator)null, mTrack.CarIndex, mPrivateTournament, mTrack.MaxSkiers, mTrack.MaxTrailPoints, mTrack.WarmupFrames));
                    }
                }
                else
                {
                     ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetGhostCommand((ServiceLocator)null, mTrack.GhostMode, mTrack.GhostParam, mTrack.CarIndex, mPrivateTournament));
                }

                ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new ServerTimeRequest(null));
            }
        }
    }
}
