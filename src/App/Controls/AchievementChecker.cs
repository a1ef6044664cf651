/*
 * Watches a skier's run in a race and fires achievements through the AchievementManager when a run
 * meets certain conditions. OnEnter fetches the track and achievement services and leaves the
 * state at once for an active-state track or race type 0. After that, OnUpdate polls physics time,
 * and OnRaceEvent runs the jump checks on a NullRecord and the finish checks on the final sector
 * record. SetRun must supply the skier first; while it is null, only the event checks run, and
 * those dereference it. OnStateChanged and Shutdown clear progress counter 47, which the first-run
 * check accumulates.
 */
using AmbientAudio;
using App.Globals;
using App.Registration;
using App.Replay;
using Configuration;
using LightmapTransfer;
using UnityEngine;

namespace App.Controls
{
	public class AchievementChecker : ServiceLocator
	{
		public SkierPhysicsController GetRun()
		{
			return this.run;
		}

		public void SetRun(SkierPhysicsController value)
		{
			this.run = value;
		}

		public override void Shutdown()
		{
			this.ClearAchievement();
			base.Shutdown();
		}

		/// <summary>
		/// Execution continues after NextState, so speedAchieved and achievements are still
		/// initialized even when the checker leaves the state.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			this.track = ServiceLocator.Get<RaceTrackController>();
			if (this.track.IsActiveState() || (int)this.track.GetRaceType() == 0)
			{
				Global.LogCategory(LogCat.ACHIEVEMENTS, "removing checker because of replay or training");
				this.NextState();
			}
			this.speedAchieved = false;
			this.achievements = ServiceLocator.Get<AchievementManager>();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			// Latch that limits the speed achievement to one trigger until Reset or the next
			// OnEnter clears it.
			if (this.speedAchieved)
			{
				return;
			}
			if (this.GetRun() != null && !this.GetRun().IsCrashing() && this.track != null && this.track.World() != null && this.track.World().PhysicsWorld != null)
			{
				float num = this.track.World().PhysicsWorld.GetElapsedTime();
				// Negative elapsed time is clamped to 0 before the 540 comparison.
				num = Mathf.Max(num, 0f);
				if (num >= 540f)
				{
					this.achievements.TriggerAchievement((int)AchievementTrigger.SpeedLimit);
					this.speedAchieved = true;
				}
			}
		}

		public void OnRaceEvent(RecordBase raceEvent)
		{
			if (raceEvent is NullRecord)
			{
				this.CheckNoJumps();
				this.CheckAllJumps();
				return;
			}
			if (raceEvent is SectorRecord)
			{
				SectorRecord record = raceEvent as SectorRecord;
				// Only an uncompleted record whose Lap equals the last checkpoint index counts as
				// the finish; with 5 checkpoints that is Lap 4.
				if (!record.Completed && record.Lap == this.track.World().Checkpoints.Count - 1)
				{
					this.CheckNegativeAir(record);
					this.CheckTiedFinish();
					this.CheckFirstRun();
					// With one checkpoint there are no intermediate checkpoints to compare, so the
					// rival check is skipped.
					if (this.track.World().Checkpoints.Count > 1)
					{
						this.CheckBeatRivals(record);
					}
				}
			}
		}

		public void OnStateChanged(GameMessage oldState, GameMessage newState)
		{
			if (this.track.IsActiveState())
			{
				Global.LogCategory(LogCat.ACHIEVEMENTS, "removing checker because of replay");
				this.NextState();
			}
			if (newState is DisqualifiedScreen)
			{
				this.ClearAchievement();
			}
		}

		public void Reset()
		{
			this.speedAchieved = false;
		}

		public void ClearAchievement()
		{
			if (this.achievements != null)
			{
				this.achievements.RemoveProgress(47);
			}
		}

		/// <summary>
		/// Fires only if every non-local rival is beaten both on final time and at every checkpoint
		/// except the last. Any tie or loss returns without a trigger: local checkpoint 0 at 12000
		/// against a rival's 12000 fails because the comparison is &lt;=.
		/// </summary>
		private void CheckBeatRivals(SectorRecord goal)
		{
			if (this.track.Ghosts.ActiveSkiers.Count == 0)
			{
				return;
			}
			if (this.GetRun().Context.GetCurrentRound().CheckPointTimes.Count < this.track.World().Checkpoints.Count)
			{
				return;
			}
			bool beatAny = false;
			for (int i = 0; i < this.track.Ghosts.GetEntryCount(); i++)
			{
				RaceInfo.RaceEntry entry = this.track.Ghosts.GetEntry(i);
				if (!entry.IsLocal)
				{
					RaceGameData rivalData = entry.RaceData;
					if (this.GetRun().Context.GetCurrentRound().FinalTime >= rivalData.GetCurrentRound().FinalTime)
					{
						return;
					}
					// A rival with fewer recorded checkpoint times than the track has also aborts
					// the whole check, rather than that rival being skipped.
					if (rivalData.GetCurrentRound().CheckPointTimes.Count < this.track.World().Checkpoints.Count)
					{
						return;
					}
					for (int j = 0; j < this.track.World().Checkpoints.Count - 1; j++)
					{
						if (this.GetRun().Context.GetCurrentRound().CheckPointTimes[j] <= rivalData.GetCurrentRound().CheckPointTimes[j])
						{
							return;
						}
					}
					beatAny = true;
				}
			}
			if (beatAny)
			{
				this.achievements.TriggerAchievement((int)AchievementTrigger.BeatRivals);
			}
		}

		private void CheckNoJumps()
		{
			if (this.track.GameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
			{
				return;
			}
			// The jump checks are skipped in MINIMODE_ROWDY; here the trigger needs the profile's
			// flag index still at 0 when the NullRecord arrives.
			if (this.GetRun().GetProfile().GetFlagIndex() == 0)
			{
				this.achievements.TriggerAchievement((int)AchievementTrigger.NoJumps);
			}
		}

		private void CheckTiedFinish()
		{
			if (this.track.Ghosts.ActiveSkiers.Count == 0)
			{
				return;
			}
			for (int i = 0; i < this.track.Ghosts.GetEntryCount(); i++)
			{
				RaceInfo.RaceEntry entry = this.track.Ghosts.GetEntry(i);
				if (!entry.IsLocal)
				{
					RaceGameData rivalData = entry.RaceData;
					if (rivalData.GetCurrentRound().FinalTime == this.GetRun().Context.GetCurrentRound().FinalTime)
					{
						this.achievements.TriggerAchievement((int)AchievementTrigger.TiedFinish);
						// The break makes one tied rival enough and keeps the trigger from firing
						// more than once per finish.
						break;
					}
				}
			}
		}

		private void CheckNegativeAir(SectorRecord goal)
		{
			if (this.GetRun().GetDistance() < 0f)
			{
				this.achievements.TriggerAchievement((int)AchievementTrigger.NegativeAir);
			}
		}

		private void CheckFirstRun()
		{
			// Only zero-score finishes add to counter 47, and the trigger needs AddProgress to
			// return exactly 10, so later increments past 10 do not fire it again.
			if (this.GetRun().Context.GetCurrentRound().Score == 0 && this.achievements.AddProgress(47, 1) == 10)
			{
				this.achievements.TriggerAchievement((int)AchievementTrigger.FirstRun);
			}
		}

		private void CheckAllJumps()
		{
			if (this.track.GameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
			{
				return;
			}
			// Triggers when the flag index has reached the profile's Flags.Count.
			if (this.GetRun().GetProfile().GetFlagIndex() == this.GetRun().GetProfile().Flags.Count)
			{
				this.achievements.TriggerAchievement((int)AchievementTrigger.AllJumps);
			}
		}

		private AchievementManager achievements;

		private RaceTrackController track;

		private SkierPhysicsController run;

		private bool speedAchieved;

		/// <summary>
		/// Implicit values follow the explicit ones: FirstRun is 47, and NoJumps through BeatRivals
		/// run 50 to 53. FirstRun therefore matches the progress id 47 used by CheckFirstRun and
		/// ClearAchievement.
		/// </summary>
		public enum AchievementTrigger
		{
			TiedFinish = 46,

			FirstRun,

			SpeedLimit = 49,

			NoJumps,

			AllJumps,

			NegativeAir,

			BeatRivals
		}
	}
}
