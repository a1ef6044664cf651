/*
 * Holds the race's ghost data: a list of RaceEntry objects, each with parsed race data, plus an
 * ActiveSkiers list of ghost infos. A pending buffer lets a new skier set be staged and then
 * swapped in by ApplyPending. SetSkiers replaces ActiveSkiers at once and drops any staged set.
 * PlayerRank follows the local entry, both from AddEntry and from SetRankInfo.
 */
using App.Globals;
using App.Requests;
using System.Collections.Generic;

namespace App.Controls
{
	public class RaceInfo
	{
		public int GetEntryCount()
		{
			return this.entries.Count;
		}

		public RaceInfo.RaceEntry AddEntry(GetGhostCommand.GhostInfo result, int skierId, bool isUserSkier)
		{
			RaceInfo.RaceEntry item = new RaceInfo.RaceEntry(result, skierId, isUserSkier);
			this.entries.Add(item);
			if (isUserSkier)
			{
				this.PlayerRank = result.Entry;
			}
			return item;
		}

		public void AddSkier(GetGhostCommand.GhostInfo result)
		{
			if (!string.IsNullOrEmpty(result.Url))
			{
				// Ghost infos with a null or empty Url never enter ActiveSkiers through this path.
				this.ActiveSkiers.Add(result);
			}
		}

		public void Clear()
		{
			this.entries.Clear();
			this.ActiveSkiers.Clear();
			this.pendingSkiers.Clear();
			this.hasPending = false;
		}

		public RaceInfo.RaceEntry GetEntry(int index)
		{
			// Uses the List indexer, so an index outside 0..GetEntryCount()-1 throws.
			return this.entries[index];
		}

		public int IndexOfSkier(int skierId)
		{
			// A negative id skips the search and, like a missed search, yields -1 after logging an
			// error.
			if (skierId >= 0)
			{
				for (int i = 0; i < this.entries.Count; i++)
				{
					if (this.entries[i].SkierId == skierId)
					{
						return i;
					}
				}
			}
			Global.LogErrorMessage("RaceInfo: index for skier found.", null);
			return -1;
		}

		public GetRankingCommand.RankingEntry GetRankInfo(int skierId)
		{
			if (skierId >= 0)
			{
				foreach (RaceInfo.RaceEntry current in this.entries)
				{
					if (current.SkierId == skierId)
					{
						return current.Skier.Entry;
					}
				}
			}
			Global.LogErrorMessage("RaceInfo: no rank info found for skier.", null);
			// The fallback is a new default RankingEntry, not null, so callers cannot tell a miss
			// apart from a real entry by null.
			return new GetRankingCommand.RankingEntry();
		}

		public void ApplyPending()
		{
			if (this.hasPending)
			{
				this.hasPending = false;
				this.ActiveSkiers.Clear();
				// Staged skiers are copied as-is, without the Url filter AddSkier applies.
				this.ActiveSkiers.AddRange(this.pendingSkiers);
				this.pendingSkiers.Clear();
			}
		}

		public void QueueSkier(GetGhostCommand.GhostInfo result)
		{
			this.pendingSkiers.Add(result);
		}

		public void SetPendingSkiers(List<GetGhostCommand.GhostInfo> results)
		{
			this.pendingSkiers.Clear();
			// The flag is set even for null input, so a later ApplyPending empties ActiveSkiers.
			this.hasPending = true;
			if (results == null)
			{
				return;
			}
			this.pendingSkiers.AddRange(results);
		}

		public void ClearEntries()
		{
			// Unlike Clear, this keeps ActiveSkiers, the pending list and the pending flag.
			this.entries.Clear();
		}

		public void SetSkiers(List<GetGhostCommand.GhostInfo> results)
		{
			this.pendingSkiers.Clear();
			this.hasPending = false;
			this.ActiveSkiers.Clear();
			if (results == null)
			{
				return;
			}
			foreach (GetGhostCommand.GhostInfo current in results)
			{
				this.AddSkier(current);
			}
		}

		public void SetRankInfo(GetRankingCommand.RankingEntry rankInfo)
		{
			this.PlayerRank = rankInfo;
			foreach (RaceInfo.RaceEntry current in this.entries)
			{
				if (current.IsLocal)
				{
					// Every local entry gets the new ranking, not just the first.
					current.Skier.Entry = rankInfo;
				}
			}
		}

		public bool ForceReload;

		public GetRankingCommand.RankingEntry PlayerRank;

		public List<GetGhostCommand.GhostInfo> ActiveSkiers = new List<GetGhostCommand.GhostInfo>();

		private List<RaceInfo.RaceEntry> entries = new List<RaceInfo.RaceEntry>();

		private bool hasPending;

		private List<GetGhostCommand.GhostInfo> pendingSkiers = new List<GetGhostCommand.GhostInfo>();

		public class RaceEntry
		{
			public RaceEntry(GetGhostCommand.GhostInfo result, int skierId, bool isUserSkier)
			{
				this.Skier = result;
				this.SkierId = skierId;
				this.IsLocal = isUserSkier;
				// The bool TryParse returns is ignored; RaceData holds whatever TryParse writes to
				// its out parameter.
				RaceGameData.TryParse(result.Url, out this.RaceData);
				if (this.Skier.IsValid)
				{
					this.RaceData.Entry.EntryName = Localization.Get("Trainer");
					this.Skier.Entry.Name = Localization.Get("Trainer");
				}
			}

			public GetGhostCommand.GhostInfo Skier;

			public RaceGameData RaceData;

			public bool IsLocal;

			public int SkierId;
		}
	}
}
