/*
 * Tracks one profile's achievements: per-id progress counters, triggered achievements waiting to
 * be sent, and the server lists held in an AchievementContainer. The owner asks CreateCommands and
 * CreateSendCommand for requests and then passes the finished transfer to OnCommandCompleted. That
 * method clears pending sends once they are accepted, and it applies fetched lists through
 * SetAchievements once any rank info it needs has arrived. SetAchievements queues popups for
 * entries not already held, totals gift rewards, replaces the container lists, merges locally
 * triggered ids and saves. A change of nickname reloads the container and resets the per-player
 * state.
 */
using App.Flow;
using App.Globals;
using App.Requests;
using AssetStreaming;
using Client.Network;
using Configuration;
using Geometry;
using LightmapTransfer;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common;
using Magic.Gui.Unity;

#pragma warning disable 108, 114

namespace App.Registration
{
	public class AchievementManager : ServiceLocator
	{
		public AchievementManager()
		{
		}

		/// <summary>
		/// Returns the container's live list, not a new one, so callers that modify it change what
		/// the next Save writes.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public List<AchievementTournamentEntry> GetCollectibleAchievements()
		{
			return this.container.CollectibleAchievements;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public List<AchievementTrackEntry> GetTournamentAchievements()
		{
			return this.container.TournamentAchievements;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public List<TriggeredAchievementRecord> GetTriggeredAchievements()
		{
			return this.container.TriggeredAchievements;
		}

		/// <summary>
		/// Loads the stored container and remembers the nickname, so OnPlayerChanged can tell a
		/// real switch from a repeated message.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			this.container = AchievementContainer.Load();
			this.currentNickname = Get<ProfileManager>().GetCurrentProfile().Player.Nickname;
		}

		public override void HandleEvent(object m, ref bool n)
		{
			base.HandleEvent(m, ref n);
			if (m is ProfileManager.ProfileChangedMessage)
			{
				this.OnPlayerChanged();
			}
		}

		/// <summary>
		/// Adds n to the counter for id m, creating the counter at n if it does not exist, and
		/// returns the new total. For example, adding 2 and then 3 to a fresh id returns 2 and then
		/// 5.
		/// </summary>
		public int AddProgress(int m, int n)
		{
			int num;
			if (this.progress.TryGetValue(m, out num))
			{
				this.progress[m] = num + n;
				Global.LogCategory(LogCat.ACHIEVEMENTS, string.Concat(new object[]
				{
					"Adding progress for ",
					m,
					", overall value: ",
					this.progress[m]
				}));
				return num + n;
			}
			this.progress.Add(m, n);
			Global.LogCategory(LogCat.ACHIEVEMENTS, string.Concat(new object[]
			{
				"Adding progress for ",
				m,
				", overall value: ",
				this.progress[m]
			}));
			return n;
		}

		/// <summary>
		/// The default profile never fetches. Otherwise a fetch is due when nothing is stored or
		/// when this nickname has not been fetched successfully yet. After that, a fetch is due
		/// only once 600 seconds have passed since the last SetAchievements. With lastFetchTime
		/// 100, an ElapsedTime of 650 gives 550 and no fetch, while 700 gives a fetch.
		/// </summary>
		public bool ShouldFetchAchievements()
		{
			string nickname = Get<ProfileManager>().GetCurrentProfile().Player.Nickname;
			bool isDefaultProfile = Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile;
			if (isDefaultProfile)
			{
				return false;
			}
			if (Get<OfflineProfileService>().GetPlayerProfile().Achievements.Encoded == null || !this.fetchedNicknames.Contains(nickname))
			{
				Global.LogCategory(LogCat.ACHIEVEMENTS, "achievements null or not retreived yet, get them");
				return true;
			}
			Global.LogCategory(LogCat.ACHIEVEMENTS, "achievements not null, do not get them now");
			return Global.ElapsedTime - this.lastFetchTime >= 600f;
		}

		public void ClearPendingAchievements()
		{
			Global.LogCategory(LogCat.ACHIEVEMENTS, "Clearing achievements");
			this.pendingAchievements.Clear();
		}

		/// <summary>
		/// Resets the rank and fetch state first, so that OnCommandCompleted judges only this
		/// round's replies. It then adds a rank request when ProgressStore has no progress, and a
		/// fetch request when ShouldFetchAchievements agrees. The default profile gets an empty
		/// list.
		/// </summary>
		public List<ClientCommand> CreateCommands()
		{
			List<ClientCommand> list = new List<ClientCommand>();
			if (Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile)
			{
				return list;
			}
			this.rankInfoReceived = false;
			this.achievementsCommand = null;
			this.needsRankInfo = (Get<ProgressStore>().GetProgress() == null);
			if (this.needsRankInfo)
			{
				list.Add(new RankInfoRequest(this));
			}
			if (this.ShouldFetchAchievements())
			{
				string nickname = Get<ProfileManager>().GetCurrentProfile().Player.Nickname;
				list.Add(new GetAchievementsCommand(nickname));
			}
			return list;
		}

		/// <summary>
		/// Returns -1 when no counter exists for the id.
		/// </summary>
		public int GetProgress(int m)
		{
			int result;
			if (this.progress.TryGetValue(m, out result))
			{
				return result;
			}
			return -1;
		}

		/// <summary>
		/// Returns a request only when all of these hold: the profile is not the default, the race
		/// session has more than its 660-second limit remaining, achievements are pending, and the
		/// session's race progress, used as credit, is above zero. Pending entries stay in place
		/// until OnCommandCompleted sees the reply.
		/// </summary>
		public ClientCommand CreateSendCommand()
		{
			if (Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile)
			{
				return null;
			}
			if (!Get<RaceSession>().HasLongTimeRemaining())
			{
				Global.LogCategory(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: credit is not valid, command not created");
				return null;
			}
			if (this.pendingAchievements.Count > 0)
			{
				int credit = Get<RaceSession>().GetRaceProgress();
				Global.LogCategory(LogCat.ACHIEVEMENTS, "achievements available");
				if (credit > 0)
				{
					ClientCommand result = new SendAchievementsRequest(credit, this.pendingAchievements);
					Global.LogCategory(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: Creating sendAchievements command with credit: " + credit);
					return result;
				}
				Global.LogCategory(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: credit is 0, command not created. Maybe next time...");
			}
			else
			{
				Global.LogCategory(LogCat.ACHIEVEMENTS, "no achievements to send");
			}
			return null;
		}

		/// <summary>
		/// A tournament entry counts as held only when a stored entry matches its id, Level and
		/// WeatherId and the stored entry's appId exceeds its Track. An entry at Level 54 never
		/// counts as held. Any other record is held when its id appears in the tournament list or
		/// the triggered list.
		/// </summary>
		public bool HasAchievement(AchievementRecord m)
		{
			if (m is AchievementTournamentEntry)
			{
				AchievementTournamentEntry entry = m as AchievementTournamentEntry;
				if (entry.Level == 54)
				{
					return false;
				}
				return this.GetCollectibleAchievements().Find((AchievementTournamentEntry k) => k.id == entry.id && k.Level == entry.Level && k.WeatherId == entry.WeatherId && k.appId > k.Track) != null;
			}
			else
			{
				if (this.GetTournamentAchievements().Find((AchievementTrackEntry q) => q.id == m.id) != null)
				{
					return true;
				}
				return this.GetTriggeredAchievements().Find((TriggeredAchievementRecord r) => r.id == m.id) != null;
			}
		}

		/// <summary>
		/// Does nothing while the transfer is still running. A successful send or an
		/// ERROR_INVALIDCREDIT reply drops the pending achievements, while other send errors keep
		/// them for a later try. A successful fetch records its Title as fetched and is applied at
		/// once, unless rank info was requested and has not yet arrived.
		/// </summary>
		public void OnCommandCompleted(StateNetworkTransfer m)
		{
			if (m.IsTransferring)
			{
				return;
			}
			SendAchievementsRequest sendRequest = m.FindCommand<SendAchievementsRequest>();
			if (sendRequest != null)
			{
				if (!sendRequest.HasError())
				{
					Global.LogCategory(LogCat.ACHIEVEMENTS, "sendachivements successful");
					this.ClearPendingAchievements();
				}
				else if (sendRequest.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_INVALIDCREDIT)
				{
					Global.LogCategory(LogCat.ACHIEVEMENTS, "achievements had invalid credit");
					this.ClearPendingAchievements();
				}
			}
			this.achievementsCommand = m.FindCommand<GetAchievementsCommand>();
			if (this.achievementsCommand != null && !this.achievementsCommand.HasError())
			{
				this.fetchedNicknames.Add(this.achievementsCommand.Title);
				if (this.needsRankInfo)
				{
					if (this.rankInfoReceived)
					{
						this.SetAchievements(this.achievementsCommand.ResultEntries, this.achievementsCommand.TrackEntries, this.achievementsCommand.TournamentEntries);
					}
				}
				else
				{
					this.SetAchievements(this.achievementsCommand.ResultEntries, this.achievementsCommand.TrackEntries, this.achievementsCommand.TournamentEntries);
				}
			}
			// Rank infos are stored in ProgressStore before a fetch result held back above is
			// applied. SetAchievements then nulls achievementsCommand, so that result is applied
			// only once.
			RankInfoRequest rankRequest = m.FindCommand<RankInfoRequest>();
			if (rankRequest != null)
			{
				this.rankInfoReceived = true;
				Get<ProgressStore>().SetRankInfos(rankRequest.RankInfos);
				if (this.achievementsCommand != null)
				{
					this.SetAchievements(this.achievementsCommand.ResultEntries, this.achievementsCommand.TrackEntries, this.achievementsCommand.TournamentEntries);
				}
			}
		}

		/// <summary>
		/// Returns early when the nickname is unchanged. Otherwise it clears queued popups, pending
		/// sends, social and progress counters, and reloads the container for the new profile.
		/// Zeroing lastFetchTime measures the 600-second wait from the start of the clock.
		/// </summary>
		public void OnPlayerChanged()
		{
			if (Get<ProfileManager>().GetCurrentProfile().Player.Nickname == this.currentNickname)
			{
				return;
			}
			Get<NotificationPopup>().ClearQueue();
			this.ClearPendingAchievements();
			this.SocialProgress.Clear();
			this.container = AchievementContainer.Load();
			this.currentNickname = Get<ProfileManager>().GetCurrentProfile().Player.Nickname;
			this.progress.Clear();
			this.lastFetchTime = 0f;
		}

		public void RemoveProgress(int m)
		{
			Global.LogCategory(LogCat.ACHIEVEMENTS, "removing progress for: " + m);
			this.progress.Remove(m);
		}

		/// <summary>
		/// Records one occurrence of achievement m. Its progress counter is dropped and its pending
		/// count goes up, so two triggers before a send leave a count of 2. The popup and the
		/// social count for network type 2 are skipped only when the RepeatAchievements flag is off
		/// and the profile already lists m. The reward, profile entry, merge and profile save
		/// happen on every call.
		/// </summary>
		public void TriggerAchievement(int m)
		{
			Global.LogCategory(LogCat.ACHIEVEMENTS, "achievement triggered: " + m);
			this.RemoveProgress(m);
			int num;
			if (this.pendingAchievements.TryGetValue(m, out num))
			{
				num = (this.pendingAchievements[m] = num + 1);
			}
			else
			{
				this.pendingAchievements.Add(m, 1);
			}
			XmlProfile player = Get<ProfileManager>().GetCurrentProfile();
			XmlOfflineProfile achievements = Get<OfflineProfileService>().GetPlayerProfile();
			bool flag = !Global.IsRuntimeFlagEnabled(AdConfig.RepeatAchievements);
			bool flag2 = achievements.Achievements.HasTriggeredAchievement(m);
			bool flag3 = !flag || (flag && !flag2);
			if (flag3)
			{
				bool flag4 = player.Player.SocialNetworkType == 2 && !string.IsNullOrEmpty(player.Player.SocialId);
				if (flag4)
				{
					if (this.SocialProgress.TryGetValue(m, out num))
					{
						num = (this.SocialProgress[m] = num + 1);
					}
					else
					{
						this.SocialProgress.Add(m, 1);
					}
				}
				NotificationPopup hu = Get<NotificationPopup>();
				hu.TryQueueAchievement(new TriggeredAchievementRecord(m, 1));
			}
			this.GrantAchievementReward(m, 0, -1);
			achievements.Achievements.AddTriggeredAchievement(m);
			this.MergeTempTriggeredAchievements(achievements);
			Get<OfflineProfileService>().Save();
		}

		/// <summary>
		/// Adds a record with count 1 for each id in the profile's temp triggered set that the
		/// triggered list lacks. Ids already in the list are left alone. OnAchievementsUpdated runs
		/// even when nothing was added.
		/// </summary>
		private void MergeTempTriggeredAchievements(XmlOfflineProfile m)
		{
			HashSet<int> tempTriggeredAchievements = m.Achievements.GetTempTriggeredAchievements();
			if (tempTriggeredAchievements.Count > 0)
			{
				List<TriggeredAchievementRecord> triggered = this.GetTriggeredAchievements();
				using (HashSet<int>.Enumerator enumerator = tempTriggeredAchievements.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						int num2 = enumerator.Current;
						bool flag = triggered.Any((TriggeredAchievementRecord k) => k.id == num2);
						if (!flag)
						{
							TriggeredAchievementRecord gG = new TriggeredAchievementRecord(num2, 1);
							Global.LogCategory(LogCat.ACHIEVEMENTS, string.Concat(new object[]
							{
								"adding triggered achievement from profile for display: ",
								gG.id,
								" ",
								gG.appId
							}));
							triggered.Add(gG);
						}
					}
				}
			}
			this.OnAchievementsUpdated();
		}

		/// <summary>
		/// Asks Resolve for a reward value. A positive value queues a gift popup whose title has
		/// %x% replaced by QueryName of that value, and zero or less queues nothing.
		/// </summary>
		private void GrantAchievementReward(int m, int n, int o = -1)
		{
			NotificationPopup hu = Get<NotificationPopup>();
			int num = Get<ProfileServiceBase>().Resolve(m, n, o);
			if (num > 0)
			{
				NotificationPopup.Notification hV = new NotificationPopup.Notification();
				hV.Title = Localization.Get("StateNotificationPopup.LabelTitle.GiftAchievement");
				hV.Title = hV.Title.Replace("%x%", Get<ProfileServiceBase>().QueryName(num, false));
				hV.Description = Localization.Get("StateNotificationPopup.TextDesc.GiftAchievement");
				hV.IconPath = Localization.Get("StateNotificationPopup.IconPath.GiftAchievement");
				hu.QueueNotification(hV);
			}
		}

		/// <summary>
		/// Hook for subclasses that runs after every merge of triggered achievements. The base does
		/// nothing.
		/// </summary>
		public virtual void OnAchievementsUpdated()
		{
		}

		/// <summary>
		/// Queues the same popup as GrantAchievementReward, but takes the value directly.
		/// SetAchievements passes its summed gift total.
		/// </summary>
		private void ShowGiftNotification(int m)
		{
			NotificationPopup hu = Get<NotificationPopup>();
			if (m > 0)
			{
				NotificationPopup.Notification hV = new NotificationPopup.Notification();
				hV.Title = Localization.Get("StateNotificationPopup.LabelTitle.GiftAchievement");
				hV.Title = hV.Title.Replace("%x%", Get<ProfileServiceBase>().QueryName(m, false));
				hV.Description = Localization.Get("StateNotificationPopup.TextDesc.GiftAchievement");
				hV.IconPath = Localization.Get("StateNotificationPopup.IconPath.GiftAchievement");
				hu.QueueNotification(hV);
			}
		}

		/// <summary>
		/// The order matters. New entries are found by comparing against the old container lists
		/// before those lists are replaced, so popups and gift totals cover only entries not held
		/// before. The server's triggered list then replaces the local one, and temp triggered ids
		/// are merged back in. The fetch time is stamped for ShouldFetchAchievements before the
		/// container is saved and the change is broadcast.
		/// </summary>
		private void SetAchievements(List<TriggeredAchievementRecord> m, List<AchievementTrackEntry> n, List<AchievementTournamentEntry> o)
		{
			this.achievementsCommand = null;
			this.giftTotal = 0;
			this.ProcessTournamentAchievements(n);
			this.ProcessCollectibleAchievements(o);
			if (this.giftTotal > 0)
			{
				this.ShowGiftNotification(this.giftTotal);
			}
			this.container.TriggeredAchievements = m;
			this.container.TournamentAchievements = n;
			this.container.CollectibleAchievements = o;
			XmlOfflineProfile achievements = Get<OfflineProfileService>().GetPlayerProfile();
			this.MergeTempTriggeredAchievements(achievements);
			this.lastFetchTime = Global.ElapsedTime;
			this.container.Save();
			Global.LogCategory(LogCat.ACHIEVEMENTS, string.Concat(new object[]
			{
				"SetAchievements: player = ",
				Get<ProfileManager>().GetCurrentProfile().Player.Nickname,
				" timestamp: ",
				this.lastFetchTime
			}));
			GameMessage.Broadcast(new AchievementsChangedMessage(), true);
		}

		/// <summary>
		/// With no stored list, every entry except Level 54 is announced. Otherwise an entry is
		/// announced when the stored list does not contain it and it is not Level 54. It is also
		/// announced when its stored match has a lower Level, or has Level 54 while the incoming
		/// entry does not. For example, stored Level 2 against incoming Level 3 is announced.
		/// </summary>
		private void ProcessCollectibleAchievements(List<AchievementTournamentEntry> m)
		{
			List<AchievementTournamentEntry> list;
			if (this.container.CollectibleAchievements == null)
			{
				Global.Fail("AchievementContainer.CollectibleAchievements == null");
				list = m.FindAll(new Predicate<AchievementTournamentEntry>(AchievementManager.IsValidCollectible));
			}
			else
			{
				list = m.FindAll(new Predicate<AchievementTournamentEntry>(this.IsNewCollectible));
				using (List<AchievementTournamentEntry>.Enumerator enumerator = m.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						AchievementTournamentEntry preNewAchievement = enumerator.Current;
						AchievementTournamentEntry gH = this.container.CollectibleAchievements.Find((AchievementTournamentEntry k) => k.Equals(preNewAchievement));
						if (gH != null)
						{
							if (preNewAchievement.Level > gH.Level || (gH.Level == 54 && preNewAchievement.Level != 54))
							{
								list.Add(preNewAchievement);
							}
						}
					}
				}
			}
			NotificationPopup hu = Get<NotificationPopup>();
			using (List<AchievementTournamentEntry>.Enumerator enumerator2 = list.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					AchievementTournamentEntry achievement = enumerator2.Current;
					hu.TryQueueAchievement(achievement);
					// Gift values are summed only after ReceivedAchievements has been set by
					// AchievementContainer.Save. Before that the entry still gets a popup but adds
					// nothing to the total.
					if (Get<OfflineProfileService>().GetPlayerProfile().ReceivedAchievements)
					{
						this.giftTotal += Get<ProfileServiceBase>().Resolve(achievement.id, achievement.Level, achievement.WeatherId);
					}
					else
					{
						Global.LogCategory(LogCat.ACHIEVEMENTS, "34");
					}
				}
			}
		}

		private static bool IsValidCollectible(AchievementTournamentEntry m)
		{
			return m.Level != 54;
		}

		/// <summary>
		/// With no stored list, every incoming entry counts as new; otherwise only entries the
		/// stored list does not contain count as new. Rewards resolve with level 0 and the entry's
		/// Tournament value.
		/// </summary>
		private void ProcessTournamentAchievements(List<AchievementTrackEntry> m)
		{
			List<AchievementTrackEntry> list;
			if (this.container.TournamentAchievements == null)
			{
				Global.Fail("AchievementContainer.TournamentAchievements == null");
				list = m;
			}
			else
			{
				list = m.FindAll(new Predicate<AchievementTrackEntry>(this.IsNewTournamentAchievement));
			}
			NotificationPopup hu = Get<NotificationPopup>();
			using (List<AchievementTrackEntry>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					AchievementTrackEntry achievement = enumerator.Current;
					hu.TryQueueAchievement(achievement);
					if (Get<OfflineProfileService>().GetPlayerProfile().ReceivedAchievements)
					{
						this.giftTotal += Get<ProfileServiceBase>().Resolve(achievement.id, 0, achievement.Tournament);
					}
					else
					{
						Global.LogCategory(LogCat.ACHIEVEMENTS, "35");
					}
				}
			}
		}

		private bool IsNewCollectible(AchievementTournamentEntry m)
		{
			return !this.container.CollectibleAchievements.Contains(m) && m.Level != 54;
		}

		private bool IsNewTournamentAchievement(AchievementTrackEntry m)
		{
			return !this.container.TournamentAchievements.Contains(m);
		}

		public const int FormatVersion = 39;

		public List<WeatherWindow> PendingCommands = new List<WeatherWindow>();

		private AchievementContainer container;

		/// <summary>
		/// Per-id trigger counts kept only for profiles with social network type 2. Cleared on
		/// player change.
		/// </summary>
		public Dictionary<int, int> SocialProgress = new Dictionary<int, int>();

		/// <summary>
		/// Maps each achievement id to the number of triggers not yet accepted. Cleared on send
		/// success, on ERROR_INVALIDCREDIT and on player change.
		/// </summary>
		private Dictionary<int, int> pendingAchievements = new Dictionary<int, int>();

		/// <summary>
		/// Nicknames fetched successfully in this session. Nothing removes them, so a profile that
		/// is switched back to still counts as fetched.
		/// </summary>
		private List<string> fetchedNicknames = new List<string>();

		private string currentNickname;

		/// <summary>
		/// Sum of Resolve results for the current SetAchievements call. Reset at the start of that
		/// call.
		/// </summary>
		private int giftTotal;

		/// <summary>
		/// Global.ElapsedTime at the last applied fetch, or 0 after a player change.
		/// </summary>
		private float lastFetchTime;

		/// <summary>
		/// Set by CreateCommands when a rank request is added. While it is set, a fetch result
		/// waits until rankInfoReceived is true.
		/// </summary>
		private bool needsRankInfo;

		/// <summary>
		/// Per-id counters from AddProgress. An id's counter is removed when that id triggers, and
		/// all counters are cleared on player change.
		/// </summary>
		private Dictionary<int, int> progress = new Dictionary<int, int>();

		private bool rankInfoReceived;

		/// <summary>
		/// Holds the fetch reply from the current transfer until it is applied. SetAchievements
		/// sets it back to null.
		/// </summary>
		private GetAchievementsCommand achievementsCommand;

		public class AchievementsChangedMessage
		{
			public AchievementsChangedMessage()
			{
			}
		}
	}
}
