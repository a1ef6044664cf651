/*
 * Runs a time-attack mini mode in which a countdown starts at the track's first configured bonus
 * time. Each checkpoint passed adds more time, and the race ends when the countdown reaches zero.
 * Initialize loads the bonus list for the track. RecordTime advances the clocks on every step, and
 * TryPassCheckpoint converts a crossing into an exact pass time and a bonus. TimeAttackState
 * snapshots the timer fields so a mode can be saved and restored. The bonus list is not part of
 * that snapshot.
 */
using App.Globals;
using App.Requests;
using Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Replay
{
	public class TimeAttackMode : MiniModeBase
	{
		public class TimeAttackState : MiniModeBase.MiniModeState
		{
			private float totalTime;

			private float segmentTime;

			private float remainingTime;

			private int lastCountdownSecond;

			private int lapCount;

			private float messageTimer;

			public TimeAttackState()
			{
			}

			public override void CopyTo(MiniModeBase mode)
			{
				base.CopyTo(mode);
				// A mode of another type still gets the base fields copied, but none of the timer
				// fields.
				if (mode is TimeAttackMode)
				{
					TimeAttackMode timeAttack = mode as TimeAttackMode;
					timeAttack.totalTime = this.totalTime;
					timeAttack.segmentTime = this.segmentTime;
					timeAttack.remainingTime = this.remainingTime;
					timeAttack.lastCountdownSecond = this.lastCountdownSecond;
					timeAttack.lapCount = this.lapCount;
					timeAttack.messageTimer = this.messageTimer;
				}
			}

			public override void CopyFrom(MiniModeBase mode)
			{
				base.CopyFrom(mode);
				if (mode is TimeAttackMode)
				{
					TimeAttackMode timeAttack = mode as TimeAttackMode;
					this.totalTime = timeAttack.totalTime;
					this.segmentTime = timeAttack.segmentTime;
					this.remainingTime = timeAttack.remainingTime;
					this.lastCountdownSecond = timeAttack.lastCountdownSecond;
					this.lapCount = timeAttack.lapCount;
					this.messageTimer = timeAttack.messageTimer;
				}
			}
		}

		private float totalTime;

		private List<float> bonusTimes = new List<float>();

		/// <summary>
		/// Time left in the current segment, counted down from 240 s per checkpoint; what remains
		/// scales the next bonus.
		/// </summary>
		private float segmentTime = 240f;

		private float remainingTime;

		private int lapCount;

		/// <summary>
		/// Starts at -1 so that the first countdown second differs from it and is logged.
		/// </summary>
		private int lastCountdownSecond = -1;

		private float messageTimer;

		protected string TrackName;

		public TimeAttackMode(string trackName)
		{
			this.TrackName = trackName;
		}

		public override MiniModeBase.MiniModeState CreateState()
		{
			return new TimeAttackMode.TimeAttackState();
		}

		protected override void ComputeTargetTime()
		{
			// Ends as the highest score among the active ghosts, or 0 if there are none, which
			// RecordTime treats as no target.
			base.BestTargetTime = 0;
			using (List<GetGhostCommand.GhostInfo>.Enumerator enumerator = base.TrackData.ActiveSkiers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					GetGhostCommand.GhostInfo current = enumerator.Current;
					if (current.Entry.Score > base.BestTargetTime)
					{
						base.BestTargetTime = current.Entry.Score;
					}
				}
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			XmlGameMiniModes xmlGameMiniModes = AppConfig.GetSection<XmlGameMiniModes>();
			if (xmlGameMiniModes == null)
			{
				Global.LogErrorMessage("GamePlayTimeAttack: could not load XmlGameMiniModes", null);
				return;
			}
			using (List<XmlGameMiniModes.TimeAttackInfo>.Enumerator enumerator = xmlGameMiniModes.TimeAttack.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					XmlGameMiniModes.TimeAttackInfo current = enumerator.Current;
					// Only the first entry whose name matches, ignoring case, is used; the break
					// stops the search there.
					if (current.TrackName.Equals(this.TrackName, StringComparison.OrdinalIgnoreCase))
					{
						using (List<XmlGameMiniModes.TimeAttackItem>.Enumerator enumerator2 = current.TimeAttackItems.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								XmlGameMiniModes.TimeAttackItem current2 = enumerator2.Current;
								this.bonusTimes.Add(current2.BonusTime);
							}
						}
						break;
					}
				}
			}
			// With no bonuses, remainingTime stays 0 and RecordTime ends the race on its first
			// step.
			if (this.bonusTimes.Count <= 0)
			{
				Global.LogWarning("GamePlayTimeAttack: no bonus times found.", null);
				return;
			}
			this.remainingTime = this.bonusTimes[0];
		}

		protected override bool TryPassCheckpoint()
		{
			float checkpointTime = base.CheckpointTimes[base.CheckpointIndex];
			if (base.GameContext.GetProgress() < checkpointTime)
			{
				return false;
			}
			// Fraction of the last step at which progress crossed the checkpoint: with previous
			// 0.4, current 0.6 and checkpoint 0.5 it is 0.5, and a 0.02 s step gives an overshoot
			// of 0.01 s.
			float fraction = (checkpointTime - base.GameContext.GetPreviousProgress()) / (base.GameContext.GetProgress() - base.GameContext.GetPreviousProgress());
			float overshoot = base.TimeSource.timeStep * fraction;
			float elapsed = base.TimeSource.GetElapsedTime();
			// Recorded in whole milliseconds; the cast truncates.
			int passTime = (int)((elapsed + overshoot) * 1000f);
			base.GameContext.Context.GetCurrentRound().CheckPointTimes.Add(passTime);
			base.CheckpointIndex++;
			this.segmentTime -= overshoot;
			// Faster segments earn more: a checkpoint reached 60 s into a 240 s segment leaves
			// 180, a ratio of 0.75.
			float segmentRatio = (float)((double)this.segmentTime / 240.0);
			this.segmentTime = 240f;
			Global.LogInfo("CurrentCheckpiont: " + base.CheckpointIndex);
			// Bonus index k belongs to checkpoint k, and index 0 is the starting time, so there
			// must be exactly one more bonus than checkpoints. The check runs after the pass is
			// already recorded.
			if (base.CheckpointTimes.Count != this.bonusTimes.Count - 1)
			{
				Global.LogErrorMessage("Checkpoints.Count != mBonusTimes.Count-1", null);
				return false;
			}
			// Each completed lap removes 5 %: a bonus of 30 on lap 1 at ratio 0.75 gives 30 × 0.95
			// × 0.75 = 21.375.
			float bonus = this.bonusTimes[base.CheckpointIndex] * (1f - (float)this.lapCount * 0.05f) * segmentRatio;
			Global.LogMessage(string.Concat(new object[]
			{
				"checkpoint: ",
				base.CheckpointIndex,
				", remaining time = ",
				this.remainingTime,
				", got time bonus ",
				bonus
			}), null);
			this.messageTimer = 4f;
			Global.LogMessage("remaining time was: " + this.remainingTime, null);
			this.remainingTime += bonus;
			List<RecordBase> events = base.Events;
			DistanceRecord record = new DistanceRecord();
			record.Distance = bonus;
			events.Add(record);
			// After the last checkpoint, the lap wraps: every index returns to 0 and the lap
			// counter grows, which lowers later bonuses.
			if (base.CheckpointIndex >= base.CheckpointTimes.Count)
			{
				base.GameContext.SetSpeed(10f, false);
				base.CheckpointIndex = 0;
				base.FlagIndex = 0;
				base.FlagCursor = 0;
				base.PreviewIndex = 0;
				this.lapCount++;
			}
			return true;
		}

		protected override void TryPreviewCheckpoint()
		{
		}

		protected override void RecordTime()
		{
			float timeStep = base.TimeSource.timeStep;
			this.segmentTime -= timeStep;
			this.totalTime += timeStep;
			if (this.messageTimer > 0f)
			{
				this.messageTimer -= timeStep;
			}
			if (this.remainingTime > 0f)
			{
				// The countdown is not decremented once it is at or below zero, so it overshoots
				// zero by at most one step.
				this.remainingTime -= timeStep;
			}
			if (this.remainingTime <= 5f)
			{
				// Ceil yields the whole second being shown, so 4.3 s counts as 5; only a change of
				// that value is logged.
				int seconds = (int)Mathf.Ceil(this.remainingTime);
				if (seconds != this.lastCountdownSecond)
				{
					Global.LogMessage(string.Concat(new object[]
					{
						"remaining time: ",
						this.remainingTime,
						", seconds: ",
						seconds
					}), null);
				}
				this.lastCountdownSecond = seconds;
				this.messageTimer = 5f;
			}
			base.LastRecordedTime = this.remainingTime;
			if (this.remainingTime <= 0f)
			{
				this.messageTimer = 10f;
				// remainingTime is zero or negative here, so adding it removes the part of the
				// final step that ran past zero: a total of 100.01 with -0.01 remaining gives
				// 100000 ms.
				base.GameContext.Context.GetCurrentRound().FinalTime = (int)((this.totalTime + this.remainingTime) * 1000.0);
				Global.LogMessage("finaltime = " + (int)((this.totalTime + this.remainingTime) * 1000.0), null);
				int difference = base.GameContext.Context.GetCurrentRound().FinalTime - base.BestTargetTime;
				// Place 1 when there is no target time or when the run lasted at least as long as
				// the best ghost's score.
				if (base.BestTargetTime == 0 || difference >= 0)
				{
					base.FinishPlace = 1;
				}
				else
				{
					base.FinishPlace = 0;
				}
				this.ResetStats();
				this.SetRaceOver(true);
				this.SetPaused(true);
			}
		}
	}
}
