/*
 * Replays a list of unchecked games one at a time in a physics simulation and reports each
 * replay's validity to the server. StartLoading loads the track and skier scenes, configures the
 * shared RaceTrackController and schedules InitWorld. LoadRaceData parses a game's Comment into
 * RaceData and builds a fresh SkierPhysicsManager. UpdateRace steps it at a raised time scale
 * until it sets RaceOver. ValidateRun then restores the time scale, judges the run, enqueues a
 * SetCheckedGameRequest, advances GameIndex and pushes the network transfer state.
 */
using AmbientAudio;
using App.Commands;
using App.Flow;
using App.Globals;
using App.Registration;
using App.Replay;
using App.Requests;
using ClientFeatures;
using Geometry;
using Json;
using LightmapTransfer;
using UnityEngine;

namespace App.Controls
{
	public class RaceRunner : RaceSessionBase
	{
		public RaceRunner()
		{
		}

		/// <summary>
		/// On a parallel track or in MINIMODE_ROWDY, a crash or missed flag neither ends the race
		/// early nor fails validation.
		/// </summary>
		protected bool IsRetryAllowed()
		{
			return this.isParallelTrack || this.RaceGameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY;
		}

		public override void ValidateRun()
		{
			UnityEngine.Time.timeScale = 1f;
			UncheckedGamesRequest.UncheckedGame game = this.GamesRequest.UncheckedGames[this.GameIndex];
			bool valid = true;
			// The else-if chain records only the first failing condition; later checks are not
			// evaluated or logged.
			if (this.RaceData == null)
			{
				Global.LogWarning("validation failed, racedata==null", null);
				valid = false;
			}
			else if (this.Controller.CameraTargetSkier.GetStatus() == SkierBase.SkierStatus.CRASHING && !this.IsRetryAllowed())
			{
				Global.LogWarning(string.Concat(new object[]
				{
					"validation failed, nick=",
					this.RaceData.Entry.EntryName,
					", skier crashed"
				}), null);
				valid = false;
			}
			else if (this.Controller.CameraTargetSkier.HasMissedFlag() && !this.IsRetryAllowed())
			{
				Global.LogWarning(string.Concat(new object[]
				{
					"validation failed, nick=",
					this.RaceData.Entry.EntryName,
					", skier missed flag"
				}), null);
				valid = false;
			}
			else if (game.Track != this.RaceData.GetTotalTime())
			{
				Global.LogWarning(string.Concat(new object[]
				{
					"validation failed, nick=",
					this.RaceData.Entry.EntryName,
					", final time does not match (server time ",
					game.Track,
					", replay time ",
					this.RaceData.GetTotalTime()
				}), null);
				valid = false;
			}
			else if (this.Controller.SimulationTime > this.RaceData.GetCurrentRound().FinalTime)
			{
				Global.LogWarning("validation failed, nick=" + this.RaceData.Entry.EntryName + ", final time is wrong", null);
				valid = false;
			}
			// The reported level is 2 for a valid run and -1 for a failed one.
			int checkLevel = 2;
			if (!valid)
			{
				Global.LogMessage("failed racedata: " + game.Comment, null);
				checkLevel = -1;
			}
			else
			{
				Global.LogMessage("validation succeeded, nick=" + this.RaceData.Entry.EntryName, null);
			}
			if (this.StopAfterEachGame || (checkLevel < 0 && this.StopOnFailure))
			{
				// Stopping returns before IsChecked is set and before GameIndex advances; a game
				// with Credit 17 leaves ResumeCredit at 18.
				this.ResumeCredit = game.Credit + 1;
				this.State = CheckState.Stopped;
				return;
			}
			game.IsChecked = valid;
			SetCheckedGameRequest value;
			// A TournamentId above -1 selects the tournament request form; otherwise the track id,
			// weather and game mode are sent.
			if (this.TournamentId > -1)
			{
				value = new SetCheckedGameRequest(this, this.TournamentId, game.Nick, checkLevel, string.Empty, game.MaxRankingPos);
			}
			else
			{
				value = new SetCheckedGameRequest(this, this.GetTrackId(), (int)this.TrackWeather, game.Nick, checkLevel, string.Empty, game.MaxRankingPos, this.RaceGameMode);
			}
			this.GameIndex++;
			Global.LogMessage("4" + valid, null);
			ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(value);
			this.PushState<StateNetworkTransfer>();
		}

		public override void CreateController()
		{
			GameObject gameObject = GameObject.Find("Track");
			int quality;
			// Mobile builds get quality 0, which turns velocity motion blur off; every other
			// target gets it on.
			if (Global.BuildTarget == MagicBuildTarget.iPhone || Global.BuildTarget == MagicBuildTarget.Android)
			{
				quality = 0;
			}
			else
			{
				quality = 1;
			}
			bool doVelocityMotionblur = quality != 0;
			this.Controller = new SkierPhysicsManager(this.TrackName, this.RaceGameMode, doVelocityMotionblur);
			this.Controller.InitializePhysics();
			this.Controller.InitializeTrack(gameObject);
			this.Controller.Reset();
			this.Controller.MaxFrameStep = 2f;
			// The simulation holds only the one skier from RaceData.
			this.Controller.AddSkier(this.RaceData, false);
			this.Controller.SetCameraLocked(true);
		}

		public override void LoadRaceData(UncheckedGamesRequest.UncheckedGame game)
		{
			if (RaceGameData.TryParse(game.Comment, out this.RaceData))
			{
				// Total time is divided by 1000 and padded by 1, so 65432 gives a RaceDuration of
				// 66.432, the SimulationTime limit in UpdateRace.
				this.RaceDuration = (float)this.RaceData.GetTotalTime() / 1000f + 1f;
				this.parallelRunCount = 0;
				this.DisposeController();
				this.CreateController();
				this.Controller.StartAllSkiers();
				this.State = CheckState.Racing;
				return;
			}
			// A parse failure goes straight to RaceOver with no simulation, and RaceData keeps
			// whatever TryParse wrote.
			Global.LogErrorMessage("could not parse racedata '" + game.Comment + "', disqualifying", null);
			this.State = CheckState.RaceOver;
		}

		public override void Cleanup()
		{
			this.DisposeController();
			UnityEngine.Object.Destroy(GameObject.Find("Track"));
			base.Cleanup();
		}

		public override void StartLoading()
		{
			base.StartLoading();
			// Loading a track restarts the pass at the first unchecked game.
			this.SetGameIndex(0);
			Global.LogCategoryMessage(LogCat.PHYSICS, "start loading track " + this.TrackName, null);
			this.LoadScene(this.TrackName, false);
			this.LoadBundle("Physic" + this.TrackName);
			GameObject gameObject = GameObject.Find("SkierScene");
			// An existing SkierScene is kept alive across scene loads rather than loaded again.
			if (!gameObject)
			{
				this.LoadScene("Skier", true);
			}
			else
			{
				UnityEngine.Object.DontDestroyOnLoad(gameObject);
			}
			LoadingStatus status = ServiceLocator.Get<LoadingStatus>();
			// The loading status is attached only if it is not already active.
			if (!status.IsActive())
			{
				this.AddChild(status);
				status.alc = false;
			}
			this.isParallelTrack = (ServiceLocator.Get<TrackCatalog>().Edition as XmlGameEdition).IsParallelTrack(this.TrackName);
			// The shared track controller is given this run's track, weather, mode and parallel
			// flag, so services reading it, such as the achievement checker's GameMode tests, see
			// matching settings.
			RaceTrackController raceTrack = ServiceLocator.Get<RaceTrackController>();
			raceTrack.TrackName = this.TrackName;
			raceTrack.PlayerIndex = this.GetTrackId();
			raceTrack.Weather = this.TrackWeather;
			raceTrack.GameMode = this.RaceGameMode;
			raceTrack.ParallelTrack = this.isParallelTrack;
			this.RunAfterLoading("InitWorld", new PostLoadingAction(this.InitWorld));
		}

		protected override void SendLogin()
		{
			base.SendLogin();
			Global.LogMessage("sending login", null);
			ServiceLocator.Get<StateNetworkTransfer>().Login(this.Nick, Global.EncodeForStorage(this.Password));
			this.PushState<StateNetworkTransfer>();
		}

		public override void UpdateRace()
		{
			if (this.Controller != null)
			{
				// A time scale of 99 runs the replay far faster than real time; ValidateRun sets
				// it back to 1.
				UnityEngine.Time.timeScale = 99f;
				this.Controller.Update();
				if (this.Controller.CameraTargetSkier.IsCrashing())
				{
					// On a parallel track the first crash starts one more round: CurrentRoundIndex
					// advances and a new controller replays it. A second crash ends the race, and
					// parallelRunCount resets for the next game.
					if (this.isParallelTrack && this.parallelRunCount < 1)
					{
						this.parallelRunCount++;
						this.RaceData.CurrentRoundIndex++;
						this.CreateController();
						this.Controller.StartAllSkiers();
						return;
					}
					this.parallelRunCount = 0;
					this.State = CheckState.RaceOver;
				}
				// These checks can all set RaceOver in the same frame; the duration check also
				// ends races that never crash.
				if (this.Controller.CameraTargetSkier.GetStatus() == SkierBase.SkierStatus.CRASHING && !this.IsRetryAllowed())
				{
					this.State = CheckState.RaceOver;
				}
				if (this.Controller.CameraTargetSkier.HasMissedFlag() && !this.IsRetryAllowed())
				{
					this.State = CheckState.RaceOver;
				}
				if (this.Controller.SimulationTime > this.RaceDuration)
				{
					this.State = CheckState.RaceOver;
				}
			}
		}

		protected void DisposeController()
		{
			if (this.Controller != null)
			{
				// Nulling the field after RestartSimulation makes repeated calls no-ops.
				this.Controller.RestartSimulation();
				this.Controller = null;
			}
		}

		private bool InitWorld()
		{
			// A missing listener is only logged; a missing Track root makes InitWorld return
			// false.
			AudioListener audioListener = Global.FindAudioListener("Track", true);
			if (audioListener == null)
			{
				Global.LogErrorMessage("EnableAudioListener: listener not found in Track.", null);
			}
			GameObject trackRoot = GameObject.Find("Track");
			if (trackRoot == null)
			{
				Global.LogErrorMessage("track root is missing", null);
				return false;
			}
			GameObject weatherRoot = GameObject.Find("Weather");
			if (weatherRoot != null)
			{
				WeatherAwareBehaviour weatherBehaviour = weatherRoot.GetComponent<WeatherAwareBehaviour>();
				if (weatherBehaviour != null)
				{
					weatherBehaviour.ApplyWeatherAndQuality(this.TrackWeather, null, false);
				}
			}
			GameObject shadowBlob = GameObject.Find("ShadowBlob");
			if (shadowBlob != null)
			{
				ShadowBlobCaster shadowCaster = shadowBlob.GetComponent<ShadowBlobCaster>();
				if (shadowCaster != null)
				{
					// The blob shadow caster is turned off for the replayed run.
					shadowCaster.enabled = false;
				}
			}
			return true;
		}

		public SkierPhysicsManager Controller;

		protected RaceGameData RaceData;

		protected float RaceDuration;

		private int parallelRunCount;

		private bool isParallelTrack;
	}
}
