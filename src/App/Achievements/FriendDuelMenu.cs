/*
 * Drives the friend-duel screen: it loads group membership and the player's friend duels over the
 * network, lists opponents with win and loss counts, and starts a race for a new challenge, an
 * accepted challenge or a stored replay. Loading runs in two rounds through StateNetworkTransfer.
 * LocalConfig queues the group and duel-list requests, then HandleMessage may queue per-duel
 * result and per-nick stats requests, and a later callback stores those answers before the rows
 * are built. GroupInfos, NickInfos, the pools of cloned canvases and the selected nick in
 * NickCurrent are shared by the handlers, the row builders and the button closures. StartRace
 * hands RequestModeChallenge to the race controller, and when DuelMenu.IsReady is set on
 * re-enable, NickCurrent and IsForceChallenge decide which race to start again.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.User;
using AmbientAudio;
using AssetStreaming;
using App.Globals;
using App.Requests;
using App.Flow;
using App.Commands;
using Client.Network;
using ClientFeatures;
using Configuration;
using LightmapTransfer;
using Geometry;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Achievements
{
    /// <summary>
    /// Screen state whose public canvases split into templates (CanvasLine, CanvasGroupTitle,
    /// CanvasGroupMember), which are cloned per row and kept hidden, and the containers the clones
    /// are added to (CanvasSwipe, CanvasGroupSwipe).
    /// </summary>
    public class FriendDuelMenu : ServiceLocator
    {
        #region "Constant"

        /// <summary>
        /// Alpha for the icon of an enabled accept or watch control; UnitHalf dims a disabled one.
        /// </summary>
        private const float UnitReal = 1f;
        private const float UnitHalf = 0.5F;

        #endregion

        #region "Public"

        public Button ButtonStart;

        public Canvas CanvasGroupMember;
        public Canvas CanvasGroupSwipe;
        public Canvas CanvasGroupTitle;
        public Canvas CanvasLine;
        public Canvas CanvasSwipe;
        /// <summary>
        /// Count of challenges awaiting the player's answer. This class only lowers it, by one per
        /// accepted, declined or multiply-accepted duel, and clamps it at zero.
        /// </summary>
        public int PendingChallenges;

        public TextInput TextInputName;

        #endregion

        #region "Private"

        private XmlGameUserConfig Config;

        /// <summary>
        /// Opponent nick to the duels with that opponent, rebuilt from each duel list; the first
        /// entry supplies the line's win and loss counts.
        /// </summary>
        private Dictionary<string, List<GetFriendDuelsRequest.FriendDuel>> GroupInfos;

        /// <summary>
        /// Set by StartRace: true when the last race started here was a replay, so OnLateEnable
        /// replays again instead of challenging.
        /// </summary>
        private bool IsForceChallenge;
        /// <summary>
        /// Marks that replay and stats requests were queued for the current load, so the next
        /// finished transfer stores their results and builds the rows.
        /// </summary>
        private bool IsInit;
        /// <summary>
        /// Stats for saved opponents that have no listed duel; each gets a stats-only line in
        /// Redesign.
        /// </summary>
        private Dictionary<string, GetFriendDuelStatsRequest.DuelStats> NickInfos = new Dictionary<string, GetFriendDuelStatsRequest.DuelStats>();

        /// <summary>
        /// The opponent last chosen for a challenge, an accept or a replay; response handling and
        /// the restart path in OnLateEnable act on it.
        /// </summary>
        private string NickCurrent;
        private string NickPlayer;
        private XmlGameOfflineProfile Offline;

        /// <summary>
        /// Cloned group titles and member rows in display order; SwipeCloud stacks them by their
        /// index.
        /// </summary>
        private List<Canvas> PoolCanvasGroup = new List<Canvas>();

        /// <summary>
        /// Cloned opponent lines, found again by their id "CanvasLine" + nick.
        /// </summary>
        private List<Canvas> PoolCanvasNick = new List<Canvas>();

        /// <summary>
        /// Expanded state per group kind, created once with all three kinds open and kept across
        /// reloads.
        /// </summary>
        private Dictionary<GetGroupCommand.GroupKind, bool> GroupOpen;

        /// <summary>
        /// Members per group kind, with the player's own entry removed.
        /// </summary>
        private Dictionary<GetGroupCommand.GroupKind, List<GetGroupCommand.GroupEntry>> GroupNickInfos;
        /// <summary>
        /// Row heights measured once in UpdateLayout; zero means not yet measured.
        /// </summary>
        protected float memberRowHeight;
        protected float lineRowHeight;

        #region "Invite Members"

        /// <summary>
        /// The duel being accepted, kept so its response and ApplyResult can reach it after it has
        /// left its list.
        /// </summary>
        private GetFriendDuelsRequest.FriendDuel InfoNickCurrent;

        /// <summary>
        /// Duel data handed to the race controller by StartRace, filled from a challenge, an accept
        /// or a replay.
        /// </summary>
        private DuelBase RequestModeChallenge;

        private InertialSwipe SwipeGroup;
        private InertialSwipe SwipeLine;

        #endregion

        #endregion

        #region "Inherited"

        /// <summary>
        /// Reacts to each StateNetworkTransfer callback by looking for the command types it queued.
        /// Each block checks for its own command, so one callback can run several of them. The
        /// first round (groups and duel list) may queue a second round and return early; the second
        /// round is recognised by IsInit. Challenge and accept responses then start a race or
        /// refresh the rows.
        /// </summary>
        public override void HandleMessage(GameMessage Message)
        {
            base.HandleMessage(Message);

            if (Message is StateNetworkTransfer)
            {
                var Transfer = Message as StateNetworkTransfer;

                if (Transfer != null)
                {
                    var ListGroups = Transfer.FindCommands<GetGroupCommand>();

                    // Groups are taken only once the transfer has finished, so member lists come
                    // from completed commands.
                    if (!Transfer.IsTransferring)
                        foreach (var Group in ListGroups)
                            AddGroup(Group);

                    var InfoList = Transfer.FindCommand<GetFriendDuelsRequest>();

                    if (!Transfer.IsTransferring &&
                        InfoList != null)
                    {
                        // The opponent map is rebuilt first because Local and NillNickInfos both
                        // read it.
                        NillGroupInfos(InfoList.Duels);

                        var IsRequest = new List<ClientCommand>();

                        // Result requests for duels matched by IsLocalUnead, plus stats requests
                        // for saved nicks without a listed duel.
                        IsRequest.AddRange(Local());

                        IsRequest.AddRange(NillNickInfos());

                        // With follow-up requests pending, the rows are built only after their
                        // answers arrive, in the IsInit block below.
                        if (IsRequest.Count > 0)
                        {
                            IsInit = true;

                            foreach (var Request_ in IsRequest)
                                Get<StateNetworkTransfer>().EnqueueCommand(Request_);

                            PushState<StateNetworkTransfer>();

                            return;
                        }

                        // Nothing more to fetch, so the rows are built now from the duel list
                        // alone.
                        InitSwipe();
                    }

                    if (!Transfer.IsTransferring &&
                        IsInit)
                    {
                        IsInit = false;

                        var ListDuelRequests = Transfer.FindCommands<GetFriendDuelRequest>();

                        foreach (var DuelRequest in ListDuelRequests)
                        {
                            // A replay is stored once per duel id; failed requests and duels that
                            // already have a replay are skipped.
                            if (DuelRequest != null &&
                                !DuelRequest.HasError() &&
                                Offline.DuelReplays.Find(X => X.Id.Equals(DuelRequest.FriendDuelId)) == null)
                                AddReplay(DuelRequest);
                        }

                        // Stored replays changed the offline profile, so it is written once after
                        // the loop.
                        if (ListDuelRequests.Count > 0)
                            Get<OfflineProfileService>().Save();

                        var ListStatsRequests = Transfer.FindCommands<GetFriendDuelStatsRequest>();

                        // Each nick must be absent here, since Dictionary.Add throws on a
                        // duplicate key; LocalConfig clears the map before each load.
                        foreach (var StatsRequest in ListStatsRequests)
                            NickInfos.Add(StatsRequest.OpponentId, StatsRequest.Stats);

                        InitSwipe();
                    }

                    var ModeChallengeRequestGet = Transfer.FindCommand<FriendDuelChallengeRequest>();

                    if (ModeChallengeRequestGet != null &&
                        !ModeChallengeRequestGet.HasError())
                    {
                        // A successful challenge returns the duel. The local player's entry is
                        // built here with a zero score, and the stats request queued with the
                        // challenge fills in the opponent item and the record.
                        RequestModeChallenge = ModeChallengeRequestGet.Duel;

                        var Edition = (XmlGameEdition) Get<TrackCatalog>().Edition;

                        var Player = new GetRankingCommand.RankingEntry();
                        Player.Name = Get<ProfileManager>().GetCurrentProfile().Player.Nickname;
                        Player.Country = Edition.ToString();
                        Player.Level = Get<ProfileManager>().GetCurrentProfile().Player.Location;
                        Player.Score = 0;

                        RequestModeChallenge.PlayerItem = Player;

                        var StatsGet = Transfer.FindCommand<GetFriendDuelStatsRequest>();

                        if (StatsGet != null &&
                            !StatsGet.HasError())
                        {
                            RequestModeChallenge.OpponentItem = StatsGet.Stats.OpponentItem;
                            RequestModeChallenge.Wins = StatsGet.Stats.Wins;
                            RequestModeChallenge.Losses = StatsGet.Stats.Losses;
                        }

                        StartRace(false);
                    }
                    else if (ModeChallengeRequestGet != null &&
                             ModeChallengeRequestGet.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_DUEL_MAX_CHALLENGES)
                    {
                        // On ERROR_DUEL_MAX_CHALLENGES no race starts and the rows are rebuilt
                        // instead; other errors change nothing here.
                        InitSwipe();
                    }

                    var ModeChallengeInfo = Transfer.FindCommand<AcceptFriendDuelRequest>();

                    if (ModeChallengeInfo != null &&
                        !ModeChallengeInfo.HasError() &&
                        ModeChallengeInfo.IsAccepted)
                    {
                        // Reuses the duel picked in LocalChallengeInfo and fills it from the
                        // accept response. The response's second player is the local side, its
                        // first player the opponent, whose score comes from Challenger.Value.
                        RequestModeChallenge = InfoNickCurrent;

                        RequestModeChallenge.Laps = ModeChallengeInfo.DuelId;
                        RequestModeChallenge.Seconds = ModeChallengeInfo.Seconds;
                        RequestModeChallenge.Weather = ModeChallengeInfo.Weather;
                        RequestModeChallenge.Track = ModeChallengeInfo.Track;

                        RequestModeChallenge.PlayerItem = ModeChallengeInfo.SecondPlayer;
                        RequestModeChallenge.OpponentItem = ModeChallengeInfo.FirstPlayer;
                        RequestModeChallenge.OpponentItem.Score = ModeChallengeInfo.Challenger.Value;

                        // Answering a challenge consumes one pending challenge; Math.Max keeps the
                        // count at zero or above, so 0 stays 0.
                        PendingChallenges = Math.Max(0, PendingChallenges - 1);

                        StartRace(false);
                    }
                    else if (ModeChallengeInfo != null &&
                             ModeChallengeInfo.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_DUEL_MULTIPLE_ACCEPT)
                    {
                        // On ERROR_DUEL_MULTIPLE_ACCEPT the duel is dropped from its list and its
                        // id goes on the ignored list, so NillGroupInfos skips it while the server
                        // still lists it.
                        GroupInfos[NickCurrent].Remove(InfoNickCurrent);

                        PendingChallenges = Math.Max(0, PendingChallenges - 1);

                        Offline.IgnoredFriendDuels.Add(InfoNickCurrent.Id);

                        // With no duels left for this opponent, the line becomes a stats-only line
                        // that carries the counts of the dropped duel.
                        if (GroupInfos[NickCurrent].Count == 0)
                        {
                            GroupInfos.Remove(NickCurrent);

                            var Request_ = new GetFriendDuelStatsRequest.DuelStats();

                            Request_.Wins = InfoNickCurrent.Wins;
                            Request_.Losses = InfoNickCurrent.Losses;

                            NickInfos.Add(NickCurrent, Request_);

                            RefreshLines();
                        }
                        else
                        {
                            // Otherwise only this opponent's existing line is redrawn, found by
                            // its id.
                            var C = PoolCanvasNick.Find(IsLocalTagExists);

                            if (C != null)
                                Redesign_CanvasLine(C, NickCurrent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the typed nick into the user config, then saves the config and the offline
        /// profile (replays, nicks and ignored ids) before leaving.
        /// </summary>
        public override void OnExit()
        {
            Config.FriendDuelNick = TextInputName.GetText();

            Get<UserConfigSection>().Save();

            Get<OfflineProfileService>().Save();

            base.OnExit();
        }

        /// <summary>
        /// Rebuilds the screen from the GUI file on each enable. It then either starts a race for
        /// NickCurrent again or reloads everything from the network.
        /// </summary>
        protected override void OnLateEnable()
        {
            base.OnLateEnable();

            // A stale flag would make the next transfer be read as the second load round.
            IsInit = false;

            Config = Get<UserConfigSection>().GetConfig() as XmlGameUserConfig;

            Offline = (XmlGameOfflineProfile) Get<OfflineProfileService>().GetPlayerProfile();

            NickPlayer = Get<ProfileManager>().GetCurrentProfile().Player.Nickname;

            SetScreenState((ScreenState) GuiReader.LoadGui(this, "StateGameMenuFriendDuel", null));

            // Row heights and positions are recomputed whenever the layout changes.
            GetScreenState().LayoutChanged = UpdateLayout;

            // CanvasLine serves only as the template for cloned lines.
            CanvasLine.isVisible = false;

            ButtonStart.OnClick = InOpen_ButtonStart;

            TextInputName.SetText(Config.FriendDuelNick);

            // DuelMenu.IsReady is cleared on use, so this restart runs once. The choice follows
            // the last race: replay again, accept the next pending duel with that opponent, or
            // send a new challenge.
            if (Get<DuelMenu>().IsReady)
            {
                Get<DuelMenu>().IsReady = false;

                if (IsForceChallenge)
                {
                    var Info = Offline.DuelReplays.FirstOrDefault(IsNickIdEqual);

                    if (Info != null)
                        LocalChallengeReplay(Info, NickCurrent);
                }
                else if (HasOpenDuelWithSelected())
                {
                    var Duel = GroupInfos[NickCurrent].FirstOrDefault(IsNickInfoRead);

                    if (Duel != null)
                        LocalChallengeInfo(Duel, NickCurrent);
                }
                else
                {
                    LocalChallenge(NickCurrent);
                }
            }

            else
            {
                // Normal entry: the cached lists are cleared and groups and duels are requested;
                // the answers arrive in HandleMessage.
                LocalConfig();
            }
        }

        /// <summary>
        /// True when the selected opponent has a duel awaiting the player's answer, meaning it is
        /// not decided and its OpponentAvatar is the player.
        /// </summary>
        public bool HasOpenDuelWithSelected()
        {
            return GroupInfos != null &&
                   GroupInfos.ContainsKey(NickCurrent) &&
                   GroupInfos[NickCurrent].FirstOrDefault(IsNickUnRead) != null;
        }

        /// <summary>
        /// True when a stored replay carries the selected opponent's nick.
        /// </summary>
        public bool HasReplayForSelected()
        {
            return Offline.DuelReplays.FirstOrDefault(IsNickIdUnRead) != null;
        }

        #endregion

        #region "Event CallBack"

        /// <summary>
        /// Measures each template's row height once, preferring an explicit height and falling back
        /// to the bounds. It then restacks the rows and activates the swipe handlers, which exist
        /// only after InitSwipe.
        /// </summary>
        protected void UpdateLayout()
        {
            if (CanvasLine != null &&
                lineRowHeight == 0f)
                lineRowHeight = CanvasLine.GetHeight() != null
                    ? CanvasLine.GetHeight().Value
                    : CanvasLine.GetBounds().height;

            if (CanvasGroupMember != null &&
                memberRowHeight == 0f)
                memberRowHeight = CanvasGroupMember.GetHeight() != null
                    ? CanvasGroupMember.GetHeight().Value
                    : CanvasGroupMember.GetBounds().height;

            SwipeCloud();

            if (SwipeLine != null)
                SwipeLine.Activate();

            if (SwipeGroup != null)
                SwipeGroup.Activate();
        }

        /// <summary>
        /// Adds a race result to every duel with the opponent named by InfoNickCurrent's opponent
        /// item, and that name must be a GroupInfos key. For example, Wins 3 and Losses 2 become 4
        /// and 2 after a win, or 3 and 3 after a loss. Nothing changes while InfoNickCurrent is
        /// null.
        /// </summary>
        public void ApplyResult(bool IsWin)
        {
            if (InfoNickCurrent != null)
            {
                var Info2s = GroupInfos[InfoNickCurrent.OpponentItem.Name];

                foreach (var Info in Info2s)
                {
                    Info.Wins = !IsWin ? Info.Wins : Info.Wins + 1;
                    Info.Losses = !IsWin ? Info.Losses + 1 : Info.Losses;
                }
            }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Stores one group's member list, keyed by the value Command.GetErrorCode() returns, after
        /// removing the player's own entry from the command's list in place. Each key can be added
        /// once per load, because Dictionary.Add throws on a duplicate and LocalConfig clears the
        /// map.
        /// </summary>
        private void AddGroup(GetGroupCommand Command)
        {
            if (GroupNickInfos == null)
                GroupNickInfos = new Dictionary<GetGroupCommand.GroupKind, List<GetGroupCommand.GroupEntry>>();

            var Members = Command.Groups;

            Members.RemoveAll(IsMembers);

            GroupNickInfos.Add(Command.GetErrorCode(), Members);
        }

        /// <summary>
        /// Builds GroupInfos from the server's duel list, keyed by whichever of OpponentName and
        /// OpponentAvatar is not the player. When OpponentName is the other player, wins and losses
        /// are swapped: with player A and OpponentName B, GetWins 5 and GetLosses 2 give key B with
        /// Wins 2 and Losses 5. Ignored duels are left out, but every key is still saved to
        /// DuelNicks.
        /// </summary>
        private void NillGroupInfos(IEnumerable<GetFriendDuelsRequest.FriendDuel> Requests)
        {
            GroupInfos = new Dictionary<string, List<GetFriendDuelsRequest.FriendDuel>>();

            var Nicker = Get<ProfileManager>().GetCurrentProfile().Player.Nickname;

            foreach (var Request in Requests)
            {
                var Key = Request.OpponentName != Nicker ? Request.OpponentName : Request.OpponentAvatar;

                var Is = Request.OpponentName != Nicker ? Request.GetLosses() : Request.GetWins();
                var It = Request.OpponentName != Nicker ? Request.GetWins() : Request.GetLosses();

                Request.Wins = Is;
                Request.Losses = It;

                if (!Offline.IgnoredFriendDuels.Contains(Request.Id))
                {
                    var Exist = GroupInfos.ContainsKey(Key);

                    if (!Exist)
                    {
                        var Add = new List<GetFriendDuelsRequest.FriendDuel>();
                        Add.Add(Request);

                        GroupInfos.Add(Key, Add);
                    }
                    else
                    {
                        GroupInfos[Key].Add(Request);
                    }
                }

                if (!Offline.DuelNicks.Contains(Key))
                    Offline.DuelNicks.Add(Key);
            }

            // Walks backwards so removals don't shift entries not yet visited; ids the server no
            // longer lists are dropped from the ignored list.
            for (var X = Offline.IgnoredFriendDuels.Count - 1; X >= 0; X--)
            {
                var Id = Offline.IgnoredFriendDuels[X];

                var Info = Requests.FirstOrDefault(Y => Y.Id == Id);

                if (Info == null)
                    Offline.IgnoredFriendDuels.Remove(Id);
            }
        }

        /// <summary>
        /// Creates one GetFriendDuelRequest per listed duel that IsLocalUnead accepts (IsWinner set
        /// and OpponentName equal to the player); AddReplay turns the results into replays.
        /// </summary>
        private List<ClientCommand> Local()
        {
            var List = new List<ClientCommand>();

            foreach (var Nick in GroupInfos.Keys)
            {
                var ListInfo = GroupInfos[Nick].FindAll(IsLocalUnead);

                foreach (var Info in ListInfo)
                    List.Add(new GetFriendDuelRequest(this, Info.Id));
            }

            return List;
        }

        /// <summary>
        /// Rebuilds the group list from scratch. Old clones are detached, then one title is added
        /// per group kind and, for expanded kinds, one row per member, all recorded in
        /// PoolCanvasGroup in display order.
        /// </summary>
        private void LocalGroupSwipe()
        {
            CanvasGroupTitle.isVisible = false;
            CanvasGroupMember.isVisible = false;

            if (PoolCanvasGroup != null)
                foreach (var C in PoolCanvasGroup)
                    C.RemoveFromParent();

            PoolCanvasGroup = new List<Canvas>();

            foreach (var Kind in GroupNickInfos.Keys)
            {
                // Per-iteration copy captured by the button closures below.
                var Has = Kind;

                var IndicesInfo = GroupNickInfos[Has];

                var CanvasGroup = (Canvas) CanvasGroupTitle.Clone(true);
                CanvasGroup.isVisible = true;
                CanvasGroup.SetId("CanvasGroup" + Has);

                var Label = CanvasGroup.GetControlById<Label>("LabelGroupTitle");
                // The title reads the localized kind name followed by the member count, such as
                // "(3)".
                Label.SetText(Localization.Get("StateGameMenuFriendDuel." + Has) + " (" + IndicesInfo.Count + ")");

                var Image = CanvasGroup.GetControlById<Image>("ImageIcon");
                var ImageName = Has != GetGroupCommand.GroupKind.Closed ? "Group" : "Fav";
                Image.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Image" + ImageName + ".png") as Texture2D);

                var GroupOpen_ = CanvasGroup.GetControlById<Button>("ButtonOpen");
                GroupOpen_.OnClick = someButton => Callback_OnGroup(Has, true);
                // Only the button for the opposite state is shown, and both are disabled for an
                // empty group. GroupOpen must hold every kind in GroupNickInfos or the indexer
                // throws.
                GroupOpen_.isVisible = !GroupOpen[Has];
                GroupOpen_.SetEnabled(IndicesInfo.Count > 0);

                var GroupClose = CanvasGroup.GetControlById<Button>("ButtonClose");
                GroupClose.OnClick = someButton => Callback_OnGroup(Has, false);
                GroupClose.isVisible = GroupOpen[Has];
                GroupClose.SetEnabled(IndicesInfo.Count > 0);

                PoolCanvasGroup.Add(CanvasGroup);

                CanvasGroupSwipe.AddChild(CanvasGroup);

                // A collapsed group shows only its title.
                if (!GroupOpen[Has])
                    continue;

                foreach (var GroupBy in IndicesInfo)
                {
                    var GroupNick = GroupBy.Name;

                    var CanvasMember = (Canvas) CanvasGroupMember.Clone(true);
                    CanvasMember.isVisible = true;
                    CanvasMember.SetId("CanvasMember" + GroupNick);

                    var ButtonMember = CanvasMember.GetControlById<Button>("ButtonMember");
                    ButtonMember.SetText(GroupNick);
                    // Clicking a member sends that member a new challenge.
                    ButtonMember.OnClick = someButton => LocalChallenge(GroupNick);

                    PoolCanvasGroup.Add(CanvasMember);

                    CanvasGroupSwipe.AddChild(CanvasMember);
                }
            }
        }

        /// <summary>
        /// Rebuilds the opponent list after detaching the old clones. It adds a full line for each
        /// opponent with duels, then a stats-only line for each NickInfos entry, whose accept
        /// button is disabled and whose VS icon is dimmed.
        /// </summary>
        private void Redesign()
        {
            CanvasLine.isVisible = false;

            if (PoolCanvasNick != null)
                foreach (var C in PoolCanvasNick)
                    C.RemoveFromParent();

            PoolCanvasNick = new List<Canvas>();

            foreach (var Nick in GroupInfos.Keys)
            {
                var Nick_ = Nick;

                var CanvasBy = (Canvas) CanvasLine.Clone(true);
                CanvasBy.isVisible = true;
                CanvasBy.SetId("CanvasLine" + Nick_);

                Redesign_CanvasLine(CanvasBy, Nick_);

                PoolCanvasNick.Add(CanvasBy);

                CanvasSwipe.AddChild(CanvasBy);
            }

            foreach (var Nick in NickInfos.Keys)
            {
                var Nick_ = Nick;

                var CanvasBy = (Canvas) CanvasLine.Clone(true);
                CanvasBy.isVisible = true;
                CanvasBy.SetId("CanvasLine" + Nick_);

                var Group = NickInfos[Nick_];

                var LabelNick = CanvasBy.GetControlById<Label>("LabelName");
                LabelNick.SetText(Nick_);

                var LabelWin = CanvasBy.GetControlById<Label>("LabelWins");
                LabelWin.SetText("" + Group.Wins);

                var LabelLoss = CanvasBy.GetControlById<Label>("LabelLoss");
                LabelLoss.SetText("" + Group.Losses);

                var ButtonAccept = CanvasBy.GetControlById<Button>("ButtonAccept");

                var Image = CanvasBy.GetControlById<Image>("ImageVs");

                ButtonAccept.SetEnabled(false);
                Image.tintColor.a = UnitHalf;

                var WatchCanvas = CanvasBy.GetControlById<Canvas>("CanvasWatch");

                var WatchButton = WatchCanvas.GetControlById<Button>("ButtonWatch");

                var WatchLabel = WatchCanvas.GetControlById<Label>("LabelValue");
                Image = WatchCanvas.GetControlById<Image>("ImageWatch");

                // The watch count and button come from stored replays with this nick. The click
                // captures the first such replay, or null, which LocalChallengeReplay ignores.
                var NumberReplayWatch = Offline.DuelReplays.FindAll(X => X.Name.Equals(Nick_)).Count;
                WatchLabel.SetText("(" + NumberReplayWatch + ")");

                var CanWatched = Offline.DuelReplays.FirstOrDefault(X => X.Name.Equals(Nick_));

                WatchCanvas.SetEnabled(CanWatched != null);
                Image.tintColor.a = !WatchCanvas.IsEffectivelyEnabled() ? UnitHalf : UnitReal;

                WatchButton.OnClick = someButton => LocalChallengeReplay(CanWatched, Nick_);

                var ButtonChallenge = CanvasBy.GetControlById<Button>("ButtonChallenge");
                ButtonChallenge.OnClick = someButton => LocalChallenge(Nick_);

                var ButtonRemove = CanvasBy.GetControlById<Button>("ButtonRemove");
                ButtonRemove.OnClick = someButton => Remove(Nick_);

                PoolCanvasNick.Add(CanvasBy);

                CanvasSwipe.AddChild(CanvasBy);
            }
        }

        /// <summary>
        /// Queues a stats request for each saved opponent nick without a listed duel, including
        /// nicks whose only duels are ignored.
        /// </summary>
        private List<ClientCommand> NillNickInfos()
        {
            var List = new List<ClientCommand>();

            foreach (var Nick in Offline.DuelNicks)
            {
                var Has = GroupInfos.Keys.Contains(Nick);

                if (!Has)
                    List.Add(new GetFriendDuelStatsRequest(this, Nick));
            }

            return List;
        }

        private void SwipeCloud()
        {
            int I;

            for (I = 0; I < PoolCanvasNick.Count; I++)
            {
                var C = PoolCanvasNick[I];

                C.SetTop(I*lineRowHeight);
                C.RefreshLayout();
            }

            var Hold = CanvasSwipe.ScrollPosition;

            CanvasSwipe.RefreshLayout();

            CanvasSwipe.UpdateScrollExtents(Hold);

            for (var I2 = 0; I2 < PoolCanvasGroup.Count; I2++)
            {
                var C = PoolCanvasGroup[I2];

                C.SetTop(I2*memberRowHeight);
                C.RefreshLayout();
            }

            Hold = CanvasGroupSwipe.ScrollPosition;

            CanvasGroupSwipe.RefreshLayout();

            CanvasGroupSwipe.UpdateScrollExtents(Hold);
        }

        /// <summary>
        /// Builds both lists, creates fresh vertical swipe handlers for the two containers and
        /// positions the rows; UpdateLayout activates the handlers.
        /// </summary>
        private void InitSwipe()
        {
            Redesign();
            LocalGroupSwipe();

            SwipeLine = new InertialSwipe(CanvasSwipe, SwipeBase.SwipeAxis.Vertical);
            SwipeLine.ScaleOnDrag = false;

            SwipeGroup = new InertialSwipe(CanvasGroupSwipe, SwipeBase.SwipeAxis.Vertical);
            SwipeGroup.ScaleOnDrag = false;

            SwipeCloud();
        }

        /// <summary>
        /// Stores one kind's expanded state and rebuilds only the group list; the opponent lines
        /// stay as they are.
        /// </summary>
        private void Callback_OnGroup(GetGroupCommand.GroupKind Name, bool IsOpen)
        {
            GroupOpen[Name] = IsOpen;

            LocalGroupSwipe();
            SwipeCloud();
        }

        /// <summary>
        /// Accepts one pending duel. The duel is taken out of its opponent's list before the
        /// request goes out and is kept in InfoNickCurrent, so the accept response in HandleMessage
        /// can fill it and start the race.
        /// </summary>
        private void LocalChallengeInfo(GetFriendDuelsRequest.FriendDuel Request, string Nick)
        {
            NickCurrent = Nick;

            InfoNickCurrent = Request;

            GroupInfos[Nick].Remove(Request);

            var Request_ = new AcceptFriendDuelRequest(this, Request.Id, true);

            Get<StateNetworkTransfer>().EnqueueCommand(Request_);

            PushState<StateNetworkTransfer>();
        }

        /// <summary>
        /// Drops an opponent's line and saved nick. Each duel awaiting the player's answer is
        /// declined and lowers PendingChallenges, and stored replays of all that opponent's duels
        /// are deleted. Nothing happens when no line has that id, and the transfer state is pushed
        /// only when a decline was queued.
        /// </summary>
        private void Remove(string Nick)
        {
            var C = PoolCanvasNick.FirstOrDefault(X => X.GetId().Equals("CanvasLine" + Nick));

            if (C != null)
            {
                Offline.DuelNicks.Remove(Nick);

                var HaveBy = false;

                if (GroupInfos.ContainsKey(Nick))
                {
                    foreach (var Info in GroupInfos[Nick])
                    {
                        if (!Info.IsWinner && Info.OpponentAvatar == NickPlayer)
                        {
                            var Request = new AcceptFriendDuelRequest(this, Info.Id, false);

                            Get<StateNetworkTransfer>().EnqueueCommand(Request);

                            HaveBy = true;

                            PendingChallenges = Math.Max(0, PendingChallenges - 1);
                        }

                        Offline.DuelReplays.RemoveAll(X => X.Id == Info.Id);
                    }
                }

                PoolCanvasNick.Remove(C);

                C.RemoveFromParent();

                SwipeCloud();

                if (HaveBy)
                    PushState<StateNetworkTransfer>();
            }
        }

        /// <summary>
        /// Starts a full reload. It clears the cached maps, sets every group kind open on first
        /// use, and queues the Open and Closed group requests with the duel list in one transfer.
        /// </summary>
        private void LocalConfig()
        {
            if (GroupInfos != null)
                GroupInfos.Clear();

            if (NickInfos != null)
                NickInfos.Clear();

            if (GroupNickInfos != null)
                GroupNickInfos.Clear();

            if (GroupOpen == null)
            {
                GroupOpen = new Dictionary<GetGroupCommand.GroupKind, bool>();
                GroupOpen.Add(GetGroupCommand.GroupKind.Private, true);
                GroupOpen.Add(GetGroupCommand.GroupKind.Open, true);
                GroupOpen.Add(GetGroupCommand.GroupKind.Closed, true);
            }

            Get<StateNetworkTransfer>().EnqueueCommand(new GetGroupCommand(this, GetGroupCommand.GroupKind.Open));
            Get<StateNetworkTransfer>().EnqueueCommand(new GetGroupCommand(this, GetGroupCommand.GroupKind.Closed));
            Get<StateNetworkTransfer>().EnqueueCommand(new GetFriendDuelsRequest(this));

            PushState<StateNetworkTransfer>();
        }

        /// <summary>
        /// Start-button path. The typed nick is challenged unless it equals the player's nick
        /// exactly (the comparison is case-sensitive); in that case a localized error is shown
        /// instead.
        /// </summary>
        private void LocalChallenges()
        {
            if (TextInputName.GetText().Equals(NickPlayer))
            {
                PushState<ErrorState>().Text.SetText(Localization.Get("StateGameMenuFriendDuel.ErrorChallengeSelf"));
            }
            else
            {
                LocalChallenge(TextInputName.GetText());
            }
        }

        /// <summary>
        /// Sends a challenge together with a stats request for the same nick; HandleMessage reads
        /// both from the finished transfer and starts the race. RequestModeChallenge stays null
        /// until that response fills it.
        /// </summary>
        private void LocalChallenge(string Nick)
        {
            NickCurrent = Nick;

            RequestModeChallenge = null;

            var Request = new FriendDuelChallengeRequest(this, Nick);

            var Request_ = new GetFriendDuelStatsRequest(this, Nick);

            Get<StateNetworkTransfer>().EnqueueCommand(Request);

            Get<StateNetworkTransfer>().EnqueueCommand(Request_);

            PushState<StateNetworkTransfer>();
        }

        /// <summary>
        /// Hands RequestModeChallenge to the race controller and writes game mode, race type,
        /// weather and track into the user config. The track is the first one whose Id equals the
        /// duel's Rank. The loading screen's return state is set to DuelMenu. Ghosts are cleared,
        /// and one is added only when the duel's Weather string is non-empty. The player's item
        /// becomes both the rank info and the start mode.
        /// </summary>
        private void StartRace(bool IsReplay)
        {
            // OnLateEnable reads this to pick a replay over a challenge when DuelMenu.IsReady is
            // set.
            IsForceChallenge = IsReplay;

            var Edition = (XmlGameEdition) Get<TrackCatalog>().Edition;

            var UserConfig = (XmlGameUserConfig) Get<UserConfigSection>().GetConfig();

            RequestModeChallenge.IsFinished = IsReplay;

            Get<RaceTrackController>().Replay = RequestModeChallenge;

            UserConfig.GameMode = (GameMode) RequestModeChallenge.Level;
            UserConfig.RaceType = 10;
            UserConfig.Weather = RequestModeChallenge.Opponent;
            UserConfig.TrackName = Edition.GetTracks().FirstOrDefault(IsLocalTracks).Name;

            Get<LoadingStatus>().ReturnState = Get<DuelMenu>();

            Get<ModeMenu>().ContinueToPlay();

            Get<RaceTrackController>().Ghosts.SetSkiers(null);

            if (!string.IsNullOrEmpty(RequestModeChallenge.Weather))
            {
                var Ghost = default(GetGhostCommand.GhostInfo);

                Ghost.Url = RequestModeChallenge.Weather;
                Ghost.Owner = RequestModeChallenge.Track;
                Ghost.IsValid = false;
                Ghost.Entry = RequestModeChallenge.OpponentItem;

                Get<RaceTrackController>().Ghosts.AddSkier(Ghost);
            }

            Get<RaceTrackController>().Ghosts.SetRankInfo(RequestModeChallenge.PlayerItem);

            Get<RaceTrackController>().StartMode = RequestModeChallenge.PlayerItem;
        }

        /// <summary>
        /// Saves a finished duel's recording as a replay under the opponent's nick, taken from the
        /// recording side whose name is not the player's. GroupInfos must hold that nick or the
        /// indexer throws, and nothing is stored if no listed duel has the id. Rank, Opponent and
        /// Level go into Slot, Seed and Tick, and LocalChallengeReplay maps them back.
        /// </summary>
        private void AddReplay(GetFriendDuelRequest Request)
        {
            var Nick = !Request.Result.Challenger.Item.Name.Equals(NickPlayer)
                ? Request.Result.Challenger.Item.Name
                : Request.Result.Opponent.Item.Name;

            var Duel = GroupInfos[Nick].FirstOrDefault(X => X.Id.Equals(Request.FriendDuelId));

            if (Duel != null)
            {
                var Replay = new DuelReplay();

                Replay.Id = Request.FriendDuelId;
                Replay.Slot = Duel.Rank;
                Replay.Seed = Duel.Opponent;
                Replay.Tick = Duel.Level;
                Replay.Recording = Request.Result;
                Replay.Name = Nick;

                Offline.DuelReplays.Add(Replay);
            }
        }

        /// <summary>
        /// Rebuilds and restacks only the opponent lines, leaving the group list as it is.
        /// </summary>
        private void RefreshLines()
        {
            Redesign();
            SwipeCloud();
        }

        /// <summary>
        /// Fills one opponent line from GroupInfos. The nick's list must be non-empty, since wins
        /// and losses are read from its first duel, which ApplyResult updates along with the
        /// others.
        /// </summary>
        private void Redesign_CanvasLine(Canvas CanvasBy, string Nick)
        {
            var LabelNick = CanvasBy.GetControlById<Label>("LabelName");
            LabelNick.SetText(Nick);

            var Info = GroupInfos[Nick][0];

            var LabelWin = CanvasBy.GetControlById<Label>("LabelWins");
            LabelWin.SetText("" + Info.Wins);

            var LabelLoss = CanvasBy.GetControlById<Label>("LabelLoss");
            LabelLoss.SetText("" + Info.Losses);

            var AcceptCanvas = CanvasBy.GetControlById<Canvas>("CanvasAccept");

            var ButtonAccept = AcceptCanvas.GetControlById<Button>("ButtonAccept");

            var ValueLabel = AcceptCanvas.GetControlById<Label>("LabelValue");

            var Image = AcceptCanvas.GetControlById<Image>("ImageVs");

            // The accept count covers duels awaiting the player's answer. The accept button
            // captures the first of them when the line is built, so the line must be redrawn after
            // the list changes.
            var Number = GroupInfos[Nick].FindAll(IsNickUnRead).Count;
            ValueLabel.SetText("(" + Number + ")");

            var OpenDuel = GroupInfos[Nick].FirstOrDefault(IsNickUnRead);

            AcceptCanvas.SetEnabled(OpenDuel != null);
            Image.tintColor.a = !AcceptCanvas.IsEffectivelyEnabled() ? UnitHalf : UnitReal;

            ButtonAccept.OnClick = someButton => LocalChallengeInfo(OpenDuel, Nick);

            var WatchCanvas = CanvasBy.GetControlById<Canvas>("CanvasWatch");

            var WatchButton = WatchCanvas.GetControlById<Button>("ButtonWatch");

            ValueLabel = WatchCanvas.GetControlById<Label>("LabelValue");
            Image = WatchCanvas.GetControlById<Image>("ImageWatch");

            // Watch count and button follow the same replay-by-nick logic as the stats-only lines
            // in Redesign.
            Number = Offline.DuelReplays.FindAll(X => X.Name.Equals(Nick)).Count;
            ValueLabel.SetText("(" + Number + ")");

            var CanWatched = Offline.DuelReplays.FirstOrDefault(X => X.Name.Equals(Nick));

            WatchCanvas.SetEnabled(CanWatched != null);
            Image.tintColor.a = !WatchCanvas.IsEffectivelyEnabled() ? UnitHalf : UnitReal;

            WatchButton.OnClick = someButton => LocalChallengeReplay(CanWatched, Nick);

            var ButtonChallenge = CanvasBy.GetControlById<Button>("ButtonChallenge");
            ButtonChallenge.OnClick = someButton => LocalChallenge(Nick);

            var ButtonRemove = CanvasBy.GetControlById<Button>("ButtonRemove");
            ButtonRemove.OnClick = someButton => Remove(Nick);
        }

        /// <summary>
        /// Replays a stored duel. The recording is resolved before its players are read, and the
        /// duel is rebuilt from the replay's fields and the recording's two sides, with the
        /// opponent's Name and Id as Weather and Track. The race then starts as a replay, and a
        /// null replay does nothing.
        /// </summary>
        private void LocalChallengeReplay(DuelReplay Request, string Nick)
        {
            if (Request != null)
            {
                NickCurrent = Nick;

                Request.Recording.Resolve();

                RequestModeChallenge = new DuelBase();
                RequestModeChallenge.Id = Request.Id;
                RequestModeChallenge.Level = Request.Tick;
                RequestModeChallenge.Opponent = Request.Seed;
                RequestModeChallenge.Rank = Request.Slot;

                RequestModeChallenge.PlayerItem = Request.Recording.Challenger.Item;
                RequestModeChallenge.OpponentItem = Request.Recording.Opponent.Item;
                RequestModeChallenge.Weather = Request.Recording.Opponent.Name;
                RequestModeChallenge.Track = Request.Recording.Opponent.Id;

                StartRace(true);
            }
        }

        /// <summary>
        /// Matches the line of the selected opponent by its id.
        /// </summary>
        private bool IsLocalTagExists(Canvas Request)
        {
            return Request.GetId().Equals("CanvasLine" + NickCurrent);
        }

        private void InOpen_ButtonStart(Button Button)
        {
            LocalChallenges();
        }

        private bool IsNickIdEqual(DuelReplay Request)
        {
            return Request.Name.Equals(NickCurrent);
        }

        /// <summary>
        /// Matches a duel awaiting the player's answer; IsNickUnRead applies the same test.
        /// </summary>
        private bool IsNickInfoRead(GetFriendDuelsRequest.FriendDuel Info)
        {
            return !Info.IsWinner && Info.OpponentAvatar.Equals(NickPlayer);
        }

        private bool IsNickUnRead(GetFriendDuelsRequest.FriendDuel Info)
        {
            return !Info.IsWinner && Info.OpponentAvatar.Equals(NickPlayer);
        }

        /// <summary>
        /// Same test as IsNickIdEqual: a replay stored under the selected opponent's nick.
        /// </summary>
        private bool IsNickIdUnRead(DuelReplay Request)
        {
            return Request.Name.Equals(NickCurrent);
        }

        /// <summary>
        /// Matches duels with IsWinner set whose OpponentName is the player; Local fetches their
        /// results.
        /// </summary>
        private bool IsLocalUnead(GetFriendDuelsRequest.FriendDuel Request)
        {
            return Request.IsWinner && Request.OpponentName.Equals(NickPlayer);
        }

        /// <summary>
        /// Matches the track whose Id equals the duel's Rank.
        /// </summary>
        private bool IsLocalTracks(XmlAppTrack Request)
        {
            return Request.Id == RequestModeChallenge.Rank;
        }

        #endregion

        #region "Request Socials Request"

        /// <summary>
        /// Matches the player's own group entry, so AddGroup can drop it.
        /// </summary>
        private Boolean IsMembers(GetGroupCommand.GroupEntry Request)
        {
            return Request.Name.Equals(NickPlayer);
        }

        #endregion
    }
}
