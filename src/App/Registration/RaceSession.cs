/*
 * Base for a race session. It holds the race progress that is used as credit, an end time on the
 * Global.ElapsedTime clock, the race type, pause and active flags, and the time scale restored
 * after a pause. OnEnter resets progress, end time and scale and turns LevelOfDetail off;
 * OnLateEnable turns it back on with no camera. SetProgressAndEndTime turns a duration into an end
 * time, from which GetRemainingTime and HasLongTimeRemaining are computed. AchievementManager
 * sends achievements only while HasLongTimeRemaining is true. Static helpers map RaceType to a
 * data type and a ghost type.
 */
using App.Globals;
using Magic.Game.Common.User;
using UnityEngine;

#pragma warning disable 108, 114

namespace App.Registration
{
	public abstract class RaceSession : LoadingState
	{
		protected RaceSession()
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int GetRaceProgress()
		{
			return this.raceProgress;
		}

		[System.Runtime.CompilerServices.SpecialName]
		protected void SetRaceProgress(int m)
		{
			this.raceProgress = m;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetEndTime()
		{
			return this.endTime;
		}

		[System.Runtime.CompilerServices.SpecialName]
		protected void SetEndTime(float m)
		{
			this.endTime = m;
		}

		/// <summary>
		/// Negative once the end time has passed. Right after OnEnter the end time is 0, so the
		/// result is minus the elapsed time.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public float GetRemainingTime()
		{
			return this.GetEndTime() - Global.ElapsedTime;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public RaceType GetRaceType()
		{
			return this.raceType;
		}

		[System.Runtime.CompilerServices.SpecialName]
		protected void SetRaceType(RaceType m)
		{
			this.raceType = m;
		}

		/// <summary>
		/// True only when strictly more than 660 seconds remain. With an end time of 1000,
		/// ElapsedTime 300 leaves 700 and passes, while 340 leaves exactly 660 and fails.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public bool HasLongTimeRemaining()
		{
			return this.GetRemainingTime() > TimeLimit;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsPausedState()
		{
			return this.isPaused;
		}

		[System.Runtime.CompilerServices.SpecialName]
		protected void SetPaused(bool m)
		{
			this.isPaused = m;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsActiveState()
		{
			return this.isActive;
		}

		[System.Runtime.CompilerServices.SpecialName]
		protected void SetActive(bool m)
		{
			this.isActive = m;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetTimeLimit()
		{
			return TimeLimit;
		}

		public abstract void Begin();

		public override void OnEnter()
		{
			base.OnEnter();
			this.GameMode = Magic.Game.Common.User.GameMode.DEFAULT;
			this.SetRaceProgress(0);
			this.SetEndTime(0f);
			this.timeScale = 1f;
			LevelOfDetail.Enabled = false;
		}

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			LevelOfDetail.CameraTransform = null;
			LevelOfDetail.Enabled = true;
		}

		/// <summary>
		/// FRIENDMATCH shares the closed tournament type, PRIVATETOURNAMENT maps to qualifying, and
		/// both duel types map to DATATYPE_DUEL. Any other value is logged and yields
		/// DATATYPE_NONE.
		/// </summary>
		public static RaceData.DataType ConvertToDataType(RaceType m)
		{
			switch (m)
			{
				case RaceType.TRAINING:
					return RaceData.DataType.DATATYPE_TRAINING;
				case RaceType.QUALIFYING:
					return RaceData.DataType.DATATYPE_QUALIFYING;
				case RaceType.TOURNAMENT:
					return RaceData.DataType.DATATYPE_TOURNAMENT;
				case RaceType.TOURNAMENT_CLOSED:
				case RaceType.FRIENDMATCH:
					return RaceData.DataType.DATATYPE_TOURNAMENT_CLOSED;
				case RaceType.CASH:
					return RaceData.DataType.DATATYPE_CASH;
				case RaceType.PRIVATETOURNAMENT:
					return RaceData.DataType.DATATYPE_QUALIFYING;
				case RaceType.DUEL_PUBLIC:
				case RaceType.DUEL_FRIEND:
					return RaceData.DataType.DATATYPE_DUEL;
				default:
					Global.LogErrorMessage("ConvertRaceTypeToDataType(): RaceType '" + m + "' not supported", null);
					return RaceData.DataType.DATATYPE_NONE;
			}
		}

		/// <summary>
		/// Cash, duel and any other unlisted types yield UNDEFINED without logging.
		/// </summary>
		public static RaceSession.GhostType ConvertToGhostType(RaceType m)
		{
			switch (m)
			{
				case RaceType.TRAINING:
					return RaceSession.GhostType.TRAINING;
				case RaceType.QUALIFYING:
					return RaceSession.GhostType.QUALIFYING;
				case RaceType.TOURNAMENT:
				case RaceType.TOURNAMENT_CLOSED:
					return RaceSession.GhostType.TOURNAMENT;
				case RaceType.PRIVATETOURNAMENT:
					return RaceSession.GhostType.PRIVATETOURNAMENT;
				default:
					return RaceSession.GhostType.UNDEFINED;
			}
		}

		public virtual void OnActiveChanged(bool m)
		{
			this.SetActive(m);
		}

		/// <summary>
		/// n is a duration in seconds from now; for example, n = 700 at ElapsedTime 50 gives an end
		/// time of 750.
		/// </summary>
		public virtual void SetProgressAndEndTime(int m, float n)
		{
			this.SetRaceProgress(m);
			this.SetEndTime(n + Global.ElapsedTime);
		}

		/// <summary>
		/// Pausing sets Unity's Time.timeScale to 0. Resuming restores the scale last given to
		/// SetTimeScale, or 1 after OnEnter.
		/// </summary>
		public virtual void OnPausedChanged(bool m)
		{
			this.SetPaused(m);
			Time.timeScale = ((!this.IsPausedState()) ? this.timeScale : 0f);
		}

		/// <summary>
		/// Takes effect at once, even while paused, which lets time run again until the next
		/// OnPausedChanged.
		/// </summary>
		public void SetTimeScale(float m)
		{
			this.timeScale = m;
			Time.timeScale = m;
		}

		public Magic.Game.Common.User.GameMode GameMode;
		public int PlayerIndex;
		public string TrackName;
		public Magic.Game.Common.User.Weather Weather;
		public int CarIndex;
		private const float TimeLimit = 660f;
		private int raceProgress;
		private float endTime;
		private RaceType raceType;
		private bool isActive;
		private float timeScale;
		private bool isPaused;

		public enum GhostType
		{
			UNDEFINED = -1,
			TRAINING,
			QUALIFYING,
			TOURNAMENT,
			PRIVATETOURNAMENT,
			SAVED,
			QUANTITY
		}
	}
}
