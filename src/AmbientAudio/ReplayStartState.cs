/*
 * Starts the replay of a recorded race. It loads ReplaySource into the track with ReplayData as
 * its ranking entry, activates the track, and hands off to RaceReporter along with IsRestart. The
 * caller sets the public fields before entering, and OnExit clears them so the next entry starts
 * fresh.
 */
using App.Controls;
using App.Requests;
using LightmapTransfer;
using Magic.Game.Common.User;

namespace AmbientAudio
{
	public class ReplayStartState : ServiceLocator
	{
		public bool IsRestart;
        public GetRankingCommand.RankingEntry ReplayData;
		public RaceGameData ReplaySource;

		public ReplayStartState()
		{
		}

		public override void OnExit()
		{
			base.OnExit();
			
			ReplaySource = null;
            ReplayData = null;
			
            IsRestart = false;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			
			RaceTrackController mTrack = ServiceLocator.Get<RaceTrackController>();

			// A restart drops the pending ghosts and forces them to reload.
			if (IsRestart)
			{
				mTrack.Ghosts.SetPendingSkiers(null);
				mTrack.Ghosts.ForceReload = true;
			}
			
			// ReplaySource must be set. When no ranking entry was given, one is built from the
			// source's entry name, total time and entry id.
			if (ReplayData == null)
			{
                ReplayData = new GetRankingCommand.RankingEntry();
                ReplayData.Name = ReplaySource.Entry.EntryName;
                ReplayData.Score = ReplaySource.GetTotalTime();
                ReplayData.Country = ReplaySource.Entry.EntryId;
			}

            // The round index is reset so the replay starts from the first round.
            ReplaySource.CurrentRoundIndex = 0;
			mTrack.SetSession(ReplaySource, ReplayData);
			mTrack.OnActiveChanged(true);
			
			// The skier is spawned here only for non-parallel tracks.
			if (!mTrack.ParallelTrack)
			{
				mTrack.SpawnSkier();
			}
			
			RaceReporter mReporter = ServiceLocator.Get<RaceReporter>();
			mReporter.IsRestart = IsRestart;
			ChangeState<RaceReporter>();
        }

		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			
			ServiceLocator.TrackEvent("racestartreplay", null);
		}
	}
}
