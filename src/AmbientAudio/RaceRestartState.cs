namespace AmbientAudio
{
	using LightmapTransfer;

	/// <summary>
	/// Starts the run anew on the loaded track, without the start menu: the skier is set up again and the race goes on
	/// as the start menu launches it (a race that needs a new game or new ghosts loads them first).
	/// </summary>
	public class RaceRestartState : ServiceLocator
	{
		public override void OnEnter()
		{
			base.OnEnter();
			RaceTrackController track = Get<RaceTrackController>();
			track.SetTimeScale(1f);
			track.OnPausedChanged(false);
			if (track.World() == null || !track.World().IsTrackReady)
			{
				ChangeState<RaceStartMenuState>();
				return;
			}
			track.Begin();
			track.OnActiveChanged(false);
			if (!track.ParallelTrack)
			{
				track.SpawnSkier();
			}
			Get<RaceHud>().Reset();
			if (!track.IsTraining() && (!track.HasLongTimeRemaining() || track.Ghosts.ForceReload))
			{
				ChangeState<RaceGhostLoadState>();
				return;
			}
			Get<RaceReporter>().IsRestart = true;
			ChangeState<RaceReporter>();
		}
	}
}
