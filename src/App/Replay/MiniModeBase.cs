/*
 * Base game-mode logic run beside the skier physics. It tracks flags, checkpoints and crash maps,
 * reads per-level key events into stat fields, and appends race records to Events. Create picks a
 * subclass, wires the physics world and ghost data and calls Initialize, and SetContext must
 * supply the skier controller before the reset and update methods use it. Update walks flags and
 * the rewind timer each step, UpdateProgress handles checkpoints and posture records, and
 * MiniModeState copies the mutable fields out and back so a run can be restored.
 */
using System.Collections.Generic;
using Magic.Game.Common.User;
using AmbientAudio;
using App.Controls;
using App.Globals;
using App.Requests;
using AppControl;
using MathUtil = AppControl.MathUtil;
using Circuits;
using Geometry;
using LightmapTransfer;
using UnityEngine;

namespace App.Replay
{
  public class MiniModeBase
  {
    protected const int CrashWarningDistance = 10;
    protected const int PreviewWindow = 100;
    public List<RecordBase> Events = new List<RecordBase>();
    public float SpeedScale = 1f;
    public SkiSettings SkiStats = new SkiSettings();
    public Vector3Data ExtraVelocity = Vector3Data.Zero;
    public bool AllowRewind;
    /// <summary>
    /// Progress values at which each checkpoint is passed, in order; the last one is the finish.
    /// </summary>
    public List<float> CheckpointTimes;
    public FeatureMap CrashMap;
    public int FinishPlace;
    public List<PathSegment> TrackSources;
    public List<TrackSegment> Flags;
    public FeatureMap GroundMap;
    public float BoostTimer;
    public float TrickScore;
    public float SecondaryScore;
    public float WindStrength;
    public float PenaltyTime;
    public float SpeedBonus;
    public float LastRecordedTime;
    public MiniModeBase.ModeStatus State;
    /// <summary>
    /// Lowest ghost score found at the first reset, or 0 when there is none; a finish at or below
    /// it earns FinishPlace 1.
    /// </summary>
    protected int BestTargetTime;
    protected int CheckpointIndex;
    protected int FlagIndex;
    /// <summary>
    /// Index of the first of the two flags CheckFlagCrash tests, moved to follow progress.
    /// </summary>
    protected int FlagCursor;
    /// <summary>
    /// Next checkpoint to announce, advanced once per checkpoint by TryPreviewCheckpoint.
    /// </summary>
    protected int PreviewIndex;
    protected bool DisableCrashCheck;
    protected bool Initialized;
    /// <summary>
    /// Progress to restart from and seconds left before restarting; a timer at zero or below means
    /// no restart is pending.
    /// </summary>
    private float rewindStartTime;
    private float rewindTimer;
    /// <summary>
    /// A crash map alpha below this counts as a crash, so the default 1 crashes on anything short
    /// of full alpha.
    /// </summary>
    protected float CrashLimit = 1f;
    protected PhysicsWorld TimeSource;
    protected RaceInfo TrackData;
    protected SkierPhysicsController GameContext;
    private bool isCrashed;
    private bool isRaceOver;
    private bool isPaused;
    private bool isGoalReached;
    private bool isWaitingToStart;
    private bool isRewinding;
    private bool isLocked;
    private bool isFinalized;

    public bool IsCrashed()
    {
      return this.isCrashed;
    }

    protected void SetCrashed(bool crashed)
    {
      this.isCrashed = crashed;
    }

    public int GetCheckpointIndex()
    {
      return this.CheckpointIndex;
    }

    public float GetCheckpointTime()
    {
      return this.CheckpointTimes[this.CheckpointIndex];
    }

    public int GetFlagIndex()
    {
      return this.FlagIndex;
    }

    public int GetNextFlagIndex()
    {
      return this.PreviewIndex;
    }

    public bool IsRaceOver()
    {
      return this.isRaceOver;
    }

    protected void SetRaceOver(bool raceOver)
    {
      this.isRaceOver = raceOver;
    }

    public bool IsPaused()
    {
      return this.isPaused;
    }

    protected void SetPaused(bool paused)
    {
      this.isPaused = paused;
    }

    public bool IsGoalReached()
    {
      return this.isGoalReached;
    }

    protected void SetGoalReached(bool goalReached)
    {
      this.isGoalReached = goalReached;
    }

    public bool IsWaitingToStart()
    {
      return this.isWaitingToStart;
    }

    protected void SetWaitingToStart(bool waitingToStart)
    {
      this.isWaitingToStart = waitingToStart;
    }

    public bool IsRewinding()
    {
      return this.isRewinding;
    }

    protected void SetRewinding(bool rewinding)
    {
      this.isRewinding = rewinding;
    }

    public bool IsLocked()
    {
      return this.isLocked;
    }

    protected void SetLocked(bool locked)
    {
      this.isLocked = locked;
    }

    public bool IsFinalized()
    {
      return this.isFinalized;
    }

    protected void SetFinalized(bool finalized)
    {
      this.isFinalized = finalized;
    }

    /// <summary>
    /// Dependencies are set before Initialize because subclasses use them there; ArcadeMode, for
    /// example, sweeps for ground through TimeSource. GameContext is not set here. MINIMODE_EXTREME
    /// and unlisted modes get the plain base class.
    /// </summary>
    public static MiniModeBase Create(GameMode mode, PhysicsWorld timeSource, RaceInfo ghosts, bool disableCrashCheck, string trackName, PathSegment path)
    {
      MiniModeBase miniMode;
      switch (mode)
      {
        case GameMode.MINIMODE_ARCADE:
          miniMode = (MiniModeBase) new ArcadeMode(trackName, path);
          break;
        case GameMode.MINIMODE_EXTREME:
          miniMode = new MiniModeBase();
          break;
        case GameMode.MINIMODE_EXTREMEICE:
          miniMode = (MiniModeBase) new IceMode();
          break;
        case GameMode.MINIMODE_LASTDOWNSWING:
          miniMode = (MiniModeBase) new LastDownswingMode();
          break;
        case GameMode.MINIMODE_ROWDY:
          miniMode = (MiniModeBase) new RowdyMode();
          break;
        case GameMode.MINIMODE_TIMEATTACK:
          miniMode = (MiniModeBase) new TimeAttackMode(trackName);
          break;
        default:
          miniMode = new MiniModeBase();
          break;
      }
      miniMode.TimeSource = timeSource;
      miniMode.TrackData = ghosts;
      miniMode.DisableCrashCheck = disableCrashCheck;
      miniMode.Initialize();
      return miniMode;
    }

    public virtual MiniModeBase.MiniModeState CreateState()
    {
      return new MiniModeBase.MiniModeState();
    }

    public virtual void Cleanup()
    {
    }

    public virtual void ResetState()
    {
      // The target time is computed once per mode instance, on the first reset, so later resets
      // keep it.
      if (!this.Initialized)
      {
        this.Initialized = true;
        this.ComputeTargetTime();
      }
      this.SetCrashed(false);
      this.SetWaitingToStart(false);
      this.SetGoalReached(false);
      this.SetRewinding(false);
      this.SetPaused(false);
      this.SetLocked(false);
      this.SetFinalized(false);
      // Events are read after the flags are cleared, so a rewind marker read here can leave the
      // mode crashed.
      this.ProcessEvents();
    }

    public virtual bool CheckSkiCrash()
    {
      return this.CheckFlagCrash();
    }

    protected virtual void ComputeTargetTime()
    {
      this.BestTargetTime = 0;
      // int.MaxValue means no score was found; ghost scores 65000 and 61000 give a target of
      // 61000, and with no entries the target stays 0.
      int num = int.MaxValue;
      foreach (GetGhostCommand.GhostInfo current in this.TrackData.ActiveSkiers)
      {
        if (current.Entry != null && current.Entry.Score < num)
          num = current.Entry.Score;
      }
      if (num >= int.MaxValue)
        return;
      this.BestTargetTime = num;
    }

    public virtual float SampleRewindValue()
    {
      // Returns -1 when there is no ground map or sampling fails, and otherwise the alpha under
      // the skier.
      if ((Object) this.GroundMap == (Object) null)
        return -1f;
      Color c;
      if (!this.GroundMap.TrySampleFeature(this.GameContext.Position(), out c, true))
        return -1f;
      return c.a;
    }

    public bool CheckCrashMap()
    {
      if ((Object) this.CrashMap != (Object) null)
      {
        Color c;
        bool flag = this.CrashMap.TrySampleFeature(this.GameContext.Position(), out c, false);
        // A failed sample counts as a crash, as does an alpha below CrashLimit; alpha 0.9 crashes
        // with the default limit 1 but passes RowdyMode's 0.4.
        if (!flag || !((double) c.a >= (double) this.CrashLimit))
        {
          // Logs only when the controller is not already crashing.
          if (!this.GameContext.IsCrashing())
            Global.LogCategoryMessage(LogCat.PHYSICS, "CrashMap value: " + (object) c.a + " limit: " + (object) this.CrashLimit + " worked: " + (object) flag);
          this.SetCrashed(true);
          return true;
        }
      }
      return false;
    }

    protected virtual void UpdateRewind()
    {
      // Entering the waiting state schedules a restart 20 progress units back after 2 seconds, so
      // progress 340 restarts at 320. The timer guard keeps a pending restart from being
      // rescheduled, and a crash cancels it.
      if (this.IsWaitingToStart() && (double) this.rewindTimer <= 0.0)
      {
        this.rewindStartTime = this.GameContext.GetProgress() - 20f;
        this.rewindTimer = 2f;
      }
      if (this.IsCrashed())
        this.rewindTimer = 0.0f;
      if ((double) this.rewindTimer > 0.0)
      {
        this.rewindTimer -= this.TimeSource.timeStep;
        if ((double) this.rewindTimer <= 0.0)
          this.GameContext.StartRace(this.rewindStartTime);
      }
    }

    protected virtual void Initialize()
    {
    }

    protected virtual bool TryPassCheckpoint()
    {
      // The caller must keep CheckpointIndex in range; UpdateProgress checks it before each call.
      float checkpointTime = this.CheckpointTimes[this.CheckpointIndex];
      if ((double) this.GameContext.GetProgress() < (double) checkpointTime)
        return false;
      float elapsed = this.TimeSource.GetElapsedTime();
      // Interpolates where in the step the checkpoint was crossed: checkpoint 100 with previous
      // progress 98 and current 102 gives 0.5, and with elapsed 10.0 and step 0.02 the stamp is
      // 10010 ms.
      float fraction = (checkpointTime - this.GameContext.GetPreviousProgress()) / (this.GameContext.GetProgress() - this.GameContext.GetPreviousProgress());
      int timeStamp = (int) ((elapsed + this.TimeSource.timeStep * fraction) * 1000f);
      this.Events.Add((RecordBase) new SectorRecord(this.CheckpointIndex, timeStamp, false));
      this.GameContext.Context.GetCurrentRound().CheckPointTimes.Add(timeStamp);
      ++this.CheckpointIndex;
      if (this.CheckpointIndex >= this.CheckpointTimes.Count)
      {
        Global.LogCategory(LogCat.PHYSICS, "Finish, finaltime = " + (object) timeStamp);
        this.GameContext.Context.GetCurrentRound().FinalTime = timeStamp;
        // A finish at or under the target gives num >= 0 and place 1; with no target any finish is
        // place 1, and a slower time gives 0.
        int num = this.BestTargetTime - timeStamp;
        if (this.BestTargetTime == 0 || num >= 0)
          this.FinishPlace = 1;
        else
          this.FinishPlace = 0;
        // Pausing stops UpdateProgress from handling further checkpoints or posture records.
        this.ResetStats();
        this.SetPaused(true);
      }
      // Reports the sector record added above.
      this.ReportEvent(this.Events[this.Events.Count - 1]);
      return true;
    }

    /// <summary>
    /// Hands an event of this run, once the run's times hold it, to the achievement checker that watches this run.
    /// </summary>
    public void ReportEvent(RecordBase record)
    {
      App.Controls.AchievementChecker checker = ServiceLocator.Get<App.Controls.AchievementChecker>();
      if (checker.IsActive() && checker.GetRun() == this.GameContext)
        checker.OnRaceEvent(record);
    }

    protected virtual void TryPreviewCheckpoint()
    {
      // Each checkpoint is announced once, when progress comes within 100 units of it, so a
      // checkpoint at 500 triggers from progress 400.
      if (this.PreviewIndex >= this.CheckpointTimes.Count)
        return;
      if ((double) this.GameContext.GetProgress() >= (double) this.CheckpointTimes[this.PreviewIndex] - 100.0)
      {
        this.Events.Add((RecordBase) new SectorRecord(this.CheckpointIndex, 0, true));
        ++this.PreviewIndex;
      }
    }

    protected virtual void ProcessEvents()
    {
      int num;
      float dist;
      // Reads every key event ReadKeyEvent yields for the current level index. Each code writes
      // one stat field, and a later event with the same code overwrites an earlier one.
      for (bool flag = this.GameContext.Context.GetCurrentRound().KeyEvents.ReadKeyEvent(((SkierBase) this.GameContext).GetLevelIndex(), out num, out dist); flag; flag = this.GameContext.Context.GetCurrentRound().KeyEvents.ReadKeyEvent(((SkierBase) this.GameContext).GetLevelIndex(), out num, out dist))
      {
        switch (num)
        {
          case 0:
            this.SpeedBonus = dist;
            continue;
          case 1:
            this.WindStrength = dist;
            continue;
          case 2:
            this.TrickScore = dist;
            continue;
          case 3:
            // Otherwise the event is read and discarded.
            if (Global.IsRuntimeFlagEnabled(AdConfig.Cheats))
            {
              this.SecondaryScore = dist;
              continue;
            }
            continue;
          case 4:
            this.PenaltyTime = dist;
            continue;
          case 5:
            this.BoostTimer = dist;
            continue;
          // The sentinel marks a rewind, and meeting it when rewinding is not allowed crashes the
          // run.
          case KeyEventStream.Sentinel:
            if (!this.AllowRewind)
            {
              this.SetCrashed(true);
              Global.LogErrorMessage("Crash triggerd: found rewind char, but it is not allowed");
              continue;
            }
            continue;
          default:
            continue;
        }
      }
    }

    protected virtual void ResetStats()
    {
      // SecondaryScore is not cleared here.
      this.BoostTimer = 0.0f;
      this.TrickScore = 0.0f;
      this.WindStrength = 0.0f;
      this.PenaltyTime = 0.0f;
      this.SpeedBonus = 0.0f;
    }

    public virtual void SetVisible(bool visible)
    {
    }

    public void SetContext(SkierPhysicsController context)
    {
      // Must be called before the update methods, which all read GameContext.
      this.GameContext = context;
    }

    public void DoNothing()
    {
    }

    public virtual void Update()
    {
      this.UpdateFlags();
      // Rewind handling runs only while State is Running; flags are still checked and the time
      // still recorded when Idle.
      if (this.State == MiniModeBase.ModeStatus.Running)
        this.UpdateRewind();
      this.RecordTime();
    }

    public virtual float EstimateSpeed()
    {
      // Searches the path around current progress, widened by twice the last step length plus 1 on
      // each side and clamped to the spline; progress 200 with a step of 3 searches [193, 207].
      float num1 = (this.GameContext.Position() - this.GameContext.PreviousPosition()).Magnitude();
      float num2 = 2f * num1;
      float num3 = this.GameContext.GetProgress() - num2 - 1f;
      float num4 = this.GameContext.GetProgress() + num2 + 1f;
      float num5 = MathUtil.Max(num3, 0.0f);
      float num6 = MathUtil.Min(num5, this.GameContext.PathSpline.GetLength());
      float num7 = MathUtil.Max(num4, 0.0f);
      float num8 = MathUtil.Min(num7, this.GameContext.PathSpline.GetLength());
      return this.GameContext.PathSpline.FindNearestPosition(this.GameContext.Position(), num6, num8, false);
    }

    public virtual void UpdateProgress()
    {
      if (this.IsPaused())
        return;
      this.TryPreviewCheckpoint();
      // Loops so that several checkpoints crossed in one step are each recorded.
      while (this.CheckpointIndex < this.CheckpointTimes.Count && this.TryPassCheckpoint())
        ;
      // A posture record is added when braking with knee angle under 10 and lean of at least 10,
      // or when landed and not braking with knee angle of at least 10.
      if (this.GameContext.IsBraking())
      {
        if ((double) this.GameContext.KneeAngle() < 10.0 && (double) this.GameContext.BodyLean() >= 10.0)
          this.Events.Add((RecordBase) new TimedRecord(this.GameContext.IsBraking(), this.GameContext.BodyLean()));
      }
      else
      {
        if (!this.GameContext.IsLanded() || (double) this.GameContext.KneeAngle() < 10.0)
          return;
        this.Events.Add((RecordBase) new TimedRecord(this.GameContext.IsBraking(), this.GameContext.BodyLean()));
      }
    }

    protected virtual void RecordTime()
    {
      this.LastRecordedTime = this.TimeSource.GetElapsedTime();
    }

    public virtual void UpdateItems()
    {
    }

    private bool CheckFlagCrash()
    {
      if (this.DisableCrashCheck)
        return false;
      int cursor = this.FlagCursor;
      // Moves forward while the next flag's Length is behind progress, stopping at Count - 2 so
      // the pair cursor and cursor+1 always exists, then moves back while the current flag is
      // ahead. Needs at least two flags.
      while (cursor < this.Flags.Count - 2 && (double) this.Flags[cursor + 1].Length < (double) this.GameContext.GetProgress())
        ++cursor;
      while (cursor > 0 && (double) this.Flags[cursor].Length > (double) this.GameContext.GetProgress())
        --cursor;
      this.FlagCursor = cursor;
      for (int index = 0; index < 2; ++index)
      {
        TrackSegment segment = this.Flags[this.FlagCursor + index];
        TrackSegment.Crossing crossing;
        bool touched;
        if (segment.Intersect(this.GameContext, true, out crossing, out touched))
        {
          // Touching either flag keeps the rewinding flag set until the next reset.
          this.SetRewinding(this.IsRewinding() | touched);
          if (crossing == TrackSegment.Crossing.NearStart || crossing == TrackSegment.Crossing.NearEnd)
          {
            Global.LogCategoryMessage(LogCat.PHYSICS, "Skicrash: flag2: " + (object) this.FlagIndex + " " + (object) crossing);
            this.SetCrashed(true);
            return true;
          }
        }
      }
      return false;
    }

    private void UpdateFlags()
    {
      // Flags are taken strictly in order, and after the last one nothing more is checked.
      if (this.FlagIndex >= this.Flags.Count)
        return;
      TrackSegment segment = this.Flags[this.FlagIndex];
      TrackSegment.Crossing crossing;
      bool touched;
      // Crash checks follow DisableCrashCheck, and touching the flag sets rewinding as in
      // CheckFlagCrash.
      if (!segment.Intersect(this.GameContext, !this.DisableCrashCheck, out crossing, out touched))
        return;
      this.SetRewinding(this.IsRewinding() | touched);
      switch (crossing)
      {
        case TrackSegment.Crossing.Inside:
          Global.LogCategoryMessage(LogCat.PHYSICS, "flag passed: " + (object) this.FlagIndex);
          ++this.FlagIndex;
          break;
        case TrackSegment.Crossing.NearStart:
        case TrackSegment.Crossing.NearEnd:
          Global.LogCategoryMessage(LogCat.PHYSICS, "Skicrash: flag" + (object) this.FlagIndex);
          this.SetCrashed(true);
          break;
        case TrackSegment.Crossing.BeforeStart:
        case TrackSegment.Crossing.AfterEnd:
          Global.LogCategoryMessage(LogCat.PHYSICS, "flag missed: " + (object) this.FlagIndex + " " + (object) crossing);
          // A miss while stopped is ignored and checked again next step. Otherwise it is recorded
          // and skipped, and the waiting state starts the restart timer in UpdateRewind.
          if (!((SkierBase) this.GameContext).IsStopped())
          {
            this.Events.Add((RecordBase) new FlagRecord(this.FlagIndex, crossing == TrackSegment.Crossing.BeforeStart));
            ++this.FlagIndex;
            this.SetWaitingToStart(true);
            // Goal reached marks a miss before the flag's start rather than past its end.
            this.SetGoalReached(crossing == TrackSegment.Crossing.BeforeStart);
          }
          break;
      }
    }

    /// <summary>
    /// Snapshot of the mode's mutable race fields. Crash and pause are the only status flags kept,
    /// and Events, SkiStats and the other flags are not part of it.
    /// </summary>
    public class MiniModeState
    {
      public bool WasCrashed;
      public int FinishPlace;
      public bool WasPaused;
      public float BoostTimer;
      public float TrickScore;
      public float SecondaryScore;
      public float WindStrength;
      public float PenaltyTime;
      public float SpeedBonus;
      protected int BestTargetTime;
      protected int CheckpointIndex;
      protected int FlagIndex;
      protected int FlagCursor;
      protected int PreviewIndex;
      protected float RewindStartTime;
      protected float RewindTimer;

      public virtual void CopyTo(MiniModeBase mode)
      {
        mode.SetCrashed(this.WasCrashed);
        mode.BoostTimer = this.BoostTimer;
        mode.TrickScore = this.TrickScore;
        mode.SecondaryScore = this.SecondaryScore;
        mode.WindStrength = this.WindStrength;
        mode.PenaltyTime = this.PenaltyTime;
        mode.SpeedBonus = this.SpeedBonus;
        mode.FinishPlace = this.FinishPlace;
        mode.SetPaused(this.WasPaused);
        mode.BestTargetTime = this.BestTargetTime;
        mode.CheckpointIndex = this.CheckpointIndex;
        mode.FlagIndex = this.FlagIndex;
        mode.FlagCursor = this.FlagCursor;
        mode.PreviewIndex = this.PreviewIndex;
        mode.rewindStartTime = this.RewindStartTime;
        mode.rewindTimer = this.RewindTimer;
      }

      public virtual void CopyFrom(MiniModeBase mode)
      {
        this.WasCrashed = mode.IsCrashed();
        this.BoostTimer = mode.BoostTimer;
        this.TrickScore = mode.TrickScore;
        this.SecondaryScore = mode.SecondaryScore;
        this.WindStrength = mode.WindStrength;
        this.PenaltyTime = mode.PenaltyTime;
        this.SpeedBonus = mode.SpeedBonus;
        this.FinishPlace = mode.FinishPlace;
        this.WasPaused = mode.IsPaused();
        this.BestTargetTime = mode.BestTargetTime;
        this.CheckpointIndex = mode.CheckpointIndex;
        this.FlagIndex = mode.FlagIndex;
        this.FlagCursor = mode.FlagCursor;
        this.PreviewIndex = mode.PreviewIndex;
        this.RewindStartTime = mode.rewindStartTime;
        this.RewindTimer = mode.rewindTimer;
      }
    }

    /// <summary>
    /// Update runs rewind handling only in Running.
    /// </summary>
    public enum ModeStatus
    {
      Idle,
      Running,
    }
  }
}
