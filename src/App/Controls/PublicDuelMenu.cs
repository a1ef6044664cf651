/*
 * Runs the public duel menu screen. On enable it loads the GUI and then does one of two things: it
 * requests the player's duel if the duel menu is flagged ready, or it requests a fresh ranking.
 * Both requests go through a pushed network-transfer state. When that transfer finishes,
 * HandleMessage reacts: a successful duel request starts the race, and a successful ranking
 * request stores the list and redraws it. The ranking is cached with a timestamp taken on every
 * assignment and is fetched again only once it is stale. The first entry is drawn into the
 * template canvas CanvasRank, and each further entry goes into a clone stacked below it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;

using AmbientAudio;
using App.Achievements;
using App.Commands;
using App.Flow;
using App.Globals;
using App.Requests;
using AssetStreaming;
using Configuration;
using Geometry;
using LightmapTransfer;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Controls
{
	public class PublicDuelMenu : ServiceLocator
	{
		public Canvas CanvasContent;
		public Button ButtonStart;
		public Canvas CanvasRank;
		/// <summary>
		/// Staleness limit, in seconds, for the cached ranking. RequestSortedRanking compares it
		/// against the time elapsed since Ranking was last assigned.
		/// </summary>
		private const int BLOCK_RESQUEST_TIMEOUT = 600; // in sec

		private List<Canvas> _rankEntries = new List<Canvas>();

		private List<GetRankingCommand.RankingEntry> _rankedList = null;
		/// <summary>
		/// Every assignment stamps the current elapsed time, including an assignment of null, so
		/// the staleness timer restarts on each set.
		/// </summary>
		public List<GetRankingCommand.RankingEntry> Ranking { get { return _rankedList; } set { _blockLastQueryResponseTime = Global.ElapsedTime; _rankedList = value; } }
		private float _blockLastQueryResponseTime;

		private XmlUserConfig _userConfig;
		private string _playerName;

		private DuelInfo _ghostRank;

		public override void HandleMessage(GameMessage message) {
			base.HandleMessage(message);

			if (message is StateNetworkTransfer) {
				var transfer = message as StateNetworkTransfer;
				if (transfer != null && transfer.IsTransferring == false) {
					// Both commands are looked up independently. A single finished transfer
					// carrying both would start the game and also refresh the list.
					var duelRequest = transfer.FindCommand<AcquireDuelRequest>();
					if (duelRequest != null) {
						if (duelRequest.HasError() == false) {
							_ghostRank = duelRequest.Duel;
							StartGame();
						}
					}
					var rankingRequest = transfer.FindCommand<GetDuelRankingRequest>();
					if (rankingRequest != null) {
						if (rankingRequest.HasError() == false) {
							Ranking = rankingRequest.SecondRankings;
							ShowRankedList();
							CanvasContent.RefreshLayout();
						}
					}
				}
				else {
					// While the transfer is still running, the cached ranking is redrawn.
					// ShowRankedList returns at once if nothing is cached.
					ShowRankedList();
				}
			}
		}

		protected override void OnLateEnable() {
			base.OnLateEnable();

			_ghostRank = null;

			_userConfig = ServiceLocator.Get<UserConfigSection>().GetConfig();
			_playerName = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Nickname;

			SetScreenState(GuiReader.LoadGui(this, "StateGameMenuPublicDuel", null));

			CanvasRank.isVisible = false;

			ButtonStart.OnClick = OnStart;

			// IsReady is consumed by resetting it to false, so the flag triggers only one duel
			// request.
			if (ServiceLocator.Get<DuelMenu>().IsReady)
			{
				ServiceLocator.Get<DuelMenu>().IsReady = false;
				RequestPersonalGameRank();
			}
			else if (!RequestSortedRanking())
			{
				ShowRankedList();
			}
		}

		/// <summary>
		/// This is a linear search by exact name. With duplicate names the first match wins. The
		/// method returns -1 when the player is absent, so no entry gets highlighted.
		/// </summary>
		private int FindPlayerRankInList(List<GetRankingCommand.RankingEntry> rankedList) {
			var playerRank = -1;
			for (var rank = 0; rank < rankedList.Count; rank++) {
				if (rankedList[rank].Name == _playerName) {
					playerRank = rank;
					break;
				}
			}
			return playerRank;
		}

		private void ShowRankedList() 
		{
			if (Ranking == null) return;

			int playerRank = FindPlayerRankInList(Ranking);

			// clean cloned entries
			foreach (var entry in _rankEntries) {
				entry.RemoveFromParent();
			}
			_rankEntries.Clear();
			
			var rankEntryCount = Ranking.Count;
			CanvasRank.isVisible = rankEntryCount > 0;

			var entryPos = CanvasRank.GetTop();
			// The loop starts at 1 because index 0 is drawn into the template itself further down.
			// Each clone sits one template height below the previous row. For example, with a
			// template top of 100 and a height of 30, clones land at 130, 160 and so on.
			for (int rank = 1; rank < rankEntryCount; rank++) {
				var entryClone = CanvasRank.Clone(true) as Canvas;
				entryClone.isVisible = true;
				if (entryClone != null)
                    {
					entryPos = entryPos + CanvasRank.GetHeight();
					entryClone.SetTop(entryPos);

					entryClone.SetEnabled(rank < rankEntryCount);

					if (entryClone.IsEffectivelyEnabled())
					{
						PopulateEntry(entryClone, Ranking[rank], playerRank == rank);
                    }

					CanvasRank.GetParent().AddChild(entryClone);
					_rankEntries.Add(entryClone);
				}
			}

			// draw first player's entry
			if (rankEntryCount > 0) {
				CanvasRank.isVisible = true;
				PopulateEntry(CanvasRank, Ranking[0], playerRank == 0);
            }
		}

		private void PopulateEntry(Control entry, GetRankingCommand.RankingEntry rank, bool isPlayer) 
		{
			var highlight = entry.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageHighlight");
			if (highlight != null)
            {
				highlight.isVisible = isPlayer;
            }

			var labelRank = entry.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelRank");
			if (labelRank != null)
            {
				// A rank id of zero or below is shown as "--" instead of a number.
				if (rank.Id > 0)
                {
					labelRank.SetText(rank.Id.ToString());
				}
				else
                {
					labelRank.SetText("--");
				}
			}

			var flag = entry.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageFlag");
			if (flag != null)
            {
				flag.SetTexture(GetFlagForGmOrDefault(rank));
			}

			labelRank = entry.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelName");
			if (labelRank != null)
			{
				var color = labelRank.GetTextColor();
				color.a = 1.0f;
				labelRank.SetTextColor(color);
				labelRank.SetText(Localization.GetOrDefault(rank.Name, rank.Name));
			}

			labelRank = entry.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelResult");
			if (labelRank != null)
			{
				// Non-positive point values are displayed as "0".
				if (rank.Points > 0)
				{
					labelRank.SetText(rank.Points.ToString());
				}
				else
				{
					labelRank.SetText("0");
				}
			}
		}

		/// <summary>
		/// The edition is looked up by the entry's Country, and the entry's Level is passed on as
		/// the location index. If no edition matches, the international flag texture is loaded.
		/// </summary>
		private Texture2D GetFlagForGmOrDefault(GetRankingCommand.RankingEntry rank) {
			var edition = Configuration.AppConfig.GetSection<XmlAppSectionEditions>().GetEdition(rank.Country);
			int location = rank.Level;
			if (edition != null) {
				return GetFlagForEditionOrDefault(edition, location);
			}

			return AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/FlagINT.png") as Texture2D;
		}

		private Texture2D GetFlagForEditionOrDefault(XmlAppEdition edition, int location) {
			string flag = string.Empty;

			if (edition != null) {
				// Editions with locations pick a per-location flag; the others use the
				// edition-wide flag.
				if (edition.Locations.Length > 0) {
					flag = edition.GetLocationFlag(location);
				} else {
					flag = edition.Flag;
				}
			}

			// If no flag name was found, the INT texture path is used instead.
			return AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Flag" + (flag.Length > 0 ? flag : "INT") + ".png") as Texture2D;
		}

		private bool RequestSortedRanking() {
			// Example: if Ranking was assigned at 50 s and the time is now 700 s, timeDiff is 650,
			// which exceeds 600, so a new request is queued. The method returns true only when it
			// pushed the transfer state.
			float timeDiff = Global.ElapsedTime - _blockLastQueryResponseTime;
			if (Ranking == null || timeDiff > BLOCK_RESQUEST_TIMEOUT) {
				var sortedRankingModel = new GetDuelRankingRequest(this, ServiceLocator.Get<RaceTrackController>().GetAdInterval(), GetDuelRankingRequest.RankingType.Default);

				ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(sortedRankingModel);

				ServiceLocator.Get<StateNetworkTransfer>().isErrorMode = true;

				PushState<StateNetworkTransfer>();
				return true;
			}
			return false;
		}

		private void RequestPersonalGameRank() {
			var bestGhostModel = new AcquireDuelRequest(this);

			ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(bestGhostModel);

			ServiceLocator.Get<StateNetworkTransfer>().isErrorMode = true;

			PushState<StateNetworkTransfer>();
		}

		/// <summary>
		/// The duel's fields are copied into the user config and the race controller. The config
		/// and replay are set before ContinueToPlay, and the ghost and start data are set after it.
		/// </summary>
		private void StartGame() {
			var editionXml = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;

			ServiceLocator.Get<RaceTrackController>().Replay = _ghostRank;

			_userConfig.GameMode = (GameMode)_ghostRank.Level;
			_userConfig.RaceType = (int)RaceType.DUEL_PUBLIC;
			_userConfig.Weather = _ghostRank.Opponent;

			// The track is chosen by matching its Id against the duel's Rank field.
			var track = editionXml.GetTracks().FirstOrDefault(t => t.Id == _ghostRank.Rank);
			_userConfig.TrackName = track.Name;

			var realGhost = new GetGhostCommand.GhostInfo() {
				Url = _ghostRank.Weather,
				Owner = _ghostRank.Track,
				IsValid = false,
				Entry = _ghostRank.OpponentItem
			};
			// The ghost entry's score is overwritten with the duel's Player value.
			realGhost.Entry.Score = _ghostRank.Player.Value;

			Global.LogInfo("ghost: " + realGhost.Entry);
            ServiceLocator.Get<LoadingStatus>().PersonalGhostCollection = ServiceLocator.Get<DuelMenu>();
            ServiceLocator.Get<ModeMenu>().ContinueToPlay();

			ServiceLocator.Get<RaceTrackController>().Ghosts.SetSkiers(new List<GetGhostCommand.GhostInfo> { realGhost });
			ServiceLocator.Get<RaceTrackController>().Ghosts.SetRankInfo(_ghostRank.PlayerItem);
			ServiceLocator.Get<RaceTrackController>().StartMode = _ghostRank.PlayerItem;
		}

		/// <summary>
		/// The race does not start here. It starts from HandleMessage once the duel request's
		/// transfer completes without error.
		/// </summary>
		private void OnStart(Button sender) {
			RequestPersonalGameRank();
		}
	}
}
