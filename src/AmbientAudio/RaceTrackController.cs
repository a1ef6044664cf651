/*
 * Runs one race session on a ski track: it loads the track scenes and asset bundles, builds a
 * physics world for the skiers, spawns the player and ghost skiers, and tears everything down on
 * exit. OnEnter reads the user config and device quality, queues scene and bundle loads, registers
 * InitWorld and the shader preview steps as post-loading actions, creates the SkierPhysicsManager
 * and pushes the first screen state. OnUpdate steps the camera and the world each frame once the
 * track reports ready. Begin or SetSession supplies the race data that SpawnSkier, NextLap,
 * SetPaused and AdvanceSlot read and extend. OnExit and WaitUntilReady release the world, and
 * OnExit also destroys the scene roots it finds by name.
 */
namespace AmbientAudio
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using Magic.Game.Common.User;
	using App.Requests;
	
	public class RaceTrackController : App.Registration.RaceSession
	{
		/// <summary>
		/// The declaration order matters: the code compares with &lt;= LOW_GPU and &gt;= NORMAL,
		/// and casts an integer device level straight to this enum, so 0 to 3 map in order from
		/// LOW_GPU_CPU to HIGH_GPU.
		/// </summary>
		public enum GameQuality
		{
			LOW_GPU_CPU,
			LOW_GPU,
			NORMAL,
			HIGH_GPU
		}
		
		public int WarmupFrames = 3;
		
		public int MaxSkiers = 5;
		
		public int MaxTrailPoints = 10;
		
		/// <summary>
		/// ApplyQualitySettings overwrites this on every OnEnter, so a value set beforehand does
		/// not survive entering the race.
		/// </summary>
		public RaceTrackController.GameQuality Quality = RaceTrackController.GameQuality.NORMAL;
		
		/// <summary>
		/// Begin copies this into the opponent field, which SpawnSkier then puts into the player's
		/// ghost entry.
		/// </summary>
		public App.Requests.GetRankingCommand.RankingEntry StartMode;
		
		// check if we're in a Duel mode
		[System.Runtime.CompilerServices.SpecialName]
		public bool IsDuelRace()
		{
			// Friend and public duels both count; the result decides whether a replay's laps and
			// time are applied, whether ghosts are forced to spawn in SetPaused, and which screen
			// OnEnter pushes first.
			return this.GetRaceType() == Magic.Game.Common.User.RaceType.DUEL_FRIEND || this.GetRaceType() == Magic.Game.Common.User.RaceType.DUEL_PUBLIC;
		}
		
		// check if we're in training mode
		[System.Runtime.CompilerServices.SpecialName]
		public bool IsTraining()
		{
			// In training, LoadGhostSettings leaves GhostMode and GhostParam unchanged.
			return this.GetRaceType() == Magic.Game.Common.User.RaceType.TRAINING;
		}
		
		/// <summary>
		/// Replaced by the device quality's particle flag when a device quality is present.
		/// </summary>
		public bool SkierParticles = true;
		
		public App.Commands.DuelBase Replay;
		
		/// <summary>
		/// Set by ApplyQualitySettings and passed to the weather behaviour in InitWorld.
		/// </summary>
		public bool LowMaterial;
		
		/// <summary>
		/// GhostMode and GhostParam are filled from the user config by LoadGhostSettings.
		/// </summary>
		public App.Requests.GetGhostCommand.GhostModes GhostMode;
		
		public string GhostParam;
		
		/// <summary>
		/// InitWorld takes this from a "Startbeep" object if one exists, so it stays null
		/// otherwise; OnExit clears it.
		/// </summary>
		public ScriptSoundGroup StartBeepSound;
		
		public bool ParallelTrack;
		
		/// <summary>
		/// Set by OnApplicationPause and consumed by OnUpdate, which refreshes every skier once the
		/// track is ready and then clears the flag.
		/// </summary>
		private bool textureDirty;
		
		/// <summary>
		/// While true, OnUpdate does nothing except call HandleFatalError, which keeps it true
		/// while the loading status is active and clears it otherwise.
		/// </summary>
		protected bool IsLoaded;
		
		/// <summary>
		/// Holds the player's and the ghosts' entries; OnActiveChanged empties the entries and
		/// OnExit clears it.
		/// </summary>
		public App.Controls.RaceInfo Ghosts = new App.Controls.RaceInfo();
		
		/// <summary>
		/// Created in Begin or replaced by SetSession, and set to null in OnExit; AdvanceSlot,
		/// NextLap, SpawnSkier, SetPaused and GetElapsedTime read it without a null check, so they
		/// need a session in place.
		/// </summary>
		private App.Controls.RaceGameData gameData;
		
		/// <summary>
		/// Last value given to SetRacingLinesVisible, read by ToggleRacingLines to flip it.
		/// </summary>
		private bool racingLinesVisible;
		
		private App.Requests.GetRankingCommand.RankingEntry opponent;
		
		/// <summary>
		/// Set by OnActiveChanged to a rig from CreateCameraRig when the race turns inactive, or to
		/// null; ReleaseWorld also clears it.
		/// </summary>
		private ControlStateSender cameraControl;
		
		[System.Runtime.CompilerServices.SpecialName]
		public ControlStateSender Camera()
		{
			return this.cameraControl;
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		protected void SetCamera(ControlStateSender value)
		{
			this.cameraControl = value;
		}
		
		/// <summary>
		/// Created in OnEnter and dropped by ReleaseWorld after its simulation is restarted.
		/// </summary>
		private SkierPhysicsManager world;
		
		[System.Runtime.CompilerServices.SpecialName]
		public SkierPhysicsManager World()
		{
			return this.world;
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		protected void SetWorld(SkierPhysicsManager value)
		{
			this.world = value;
		}
		
		/// <summary>
		/// Builds the player's race data from the current profile (nickname, location, settings),
		/// the catalog edition id and the session's mode, track and weather, with a start value of
		/// zero. One empty round is added so Rounds[0] exists for AdvanceSlot and the later lap
		/// logic.
		/// </summary>
		public override void Begin()
		{
			App.Registration.RaceEntryInfo entry = new App.Registration.RaceEntryInfo();
			App.Flow.ProfileManager profiles = LightmapTransfer.ServiceLocator.Get<App.Flow.ProfileManager>();
			entry.EntryName = profiles.GetCurrentProfile().Player.Nickname;
			entry.EntryId = LightmapTransfer.ServiceLocator.Get<Geometry.TrackCatalog>().Edition.Id;
			entry.EntryVersion = profiles.GetCurrentProfile().Player.Location;
			App.Controls.SkierAppearance appearance = new App.Controls.SkierAppearance(profiles.GetCurrentProfile().Settings);
			App.Controls.SkiSettings settings = new App.Controls.SkiSettings(this.GameMode, this.TrackName, this.Weather);
			int startValue = 0;
			this.gameData = new App.Controls.RaceGameData(App.Registration.RaceSession.ConvertToDataType(this.GetRaceType()), startValue, entry, appearance, settings, this.GameMode);
			this.gameData.Rounds.Add(new App.Controls.RaceRound());
			this.opponent = this.StartMode;
		}
		
		/// <summary>
		/// Releases the world before the base class continues waiting.
		/// </summary>
		public override void WaitUntilReady()
		{
			this.ReleaseWorld();
			base.WaitUntilReady();
		}
		
		/// <summary>
		/// Beyond the base call, nothing happens unless a world exists and its track is ready. Each
		/// ambient looper has spawning switched on again, ghost entries are cleared and the world
		/// is reset. Racing lines follow the active flag; a camera rig is requested only when
		/// becoming inactive. For active = true the camera is null, so the HUD gets a null event;
		/// for false, the base CreateCameraRig also returns null, so OnTrackReady runs only when a
		/// subclass supplies a rig.
		/// </summary>
		public override void OnActiveChanged(bool active)
		{
			base.OnActiveChanged(active);
			if (this.World() == null || !this.World().IsTrackReady)
			{
				return;
			}
			// The "as" cast can yield null, which the check below guards.
			AmbientSoundLooper[] loopers = UnityEngine.Object.FindObjectsOfType(typeof(AmbientSoundLooper)) as AmbientSoundLooper[];
			if (loopers != null)
			{
				foreach (AmbientSoundLooper looper in loopers)
				{
					looper.SpawnEnabled = true;
				}
			}
			this.Ghosts.ClearEntries();
			this.World().Reset();
			this.SetRacingLinesVisible(active);
			this.SetCamera((!active) ? this.CreateCameraRig() : null);
			if (this.Camera() == null)
			{
				LightmapTransfer.ServiceLocator.Get<RaceHud>().OnRaceEvent((App.Controls.PedalControl)null);
			}
			else
			{
				this.OnTrackReady();
			}
		}
		
		/// <summary>
		/// The state swap is forwarded to the achievement checker only while that checker is
		/// active.
		/// </summary>
		public override void ReplaceChild(Configuration.GameMessage previous, Configuration.GameMessage next)
		{
			base.ReplaceChild(previous, next);
			if (LightmapTransfer.ServiceLocator.Get<App.Controls.AchievementChecker>().IsActive())
			{
				LightmapTransfer.ServiceLocator.Get<App.Controls.AchievementChecker>().OnStateChanged(previous, next);
			}
		}
		
		/// <summary>
		/// Child states are closed first, then the session data, HUD and world are released. The
		/// scene roots are removed last: "Track" and "HudScene" are destroyed directly, while
		/// "TrackHq" and the arcade symbols are destroyed only when found, since they are loaded
		/// only for some qualities and modes.
		/// </summary>
		public override void OnExit()
		{
			this.CloseStates();
			this.Ghosts.Clear();
			this.Replay = null;
			this.gameData = null;
			LightmapTransfer.ServiceLocator.Get<RaceHud>().Release();
			this.ReleaseWorld();
			this.StartBeepSound = null;
			this.IsLoaded = false;
			this.textureDirty = false;
			UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("Track"));
			UnityEngine.GameObject trackHq = UnityEngine.GameObject.Find("TrackHq");
			if (trackHq)
			{
				UnityEngine.Object.Destroy(trackHq);
			}
			UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("HudScene"));
			UnityEngine.GameObject arcadeSymbols = UnityEngine.GameObject.Find("MiniMode-Arcade-Symbols");
			if (arcadeSymbols)
			{
				UnityEngine.Object.Destroy(arcadeSymbols);
			}
			base.OnExit();
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			// Quality is applied first because it decides below whether the high-quality scene is
			// loaded.
			this.ApplyQualitySettings();
			XmlGameUserConfig config = LightmapTransfer.ServiceLocator.Get<App.Flow.UserConfigSection>().GetConfig() as XmlGameUserConfig;
			// A missing config, or one of another type, is reported through Fail and entry stops
			// here without a world being created.
			if (config == null)
			{
				App.Globals.Global.Fail("corrupt user config");
				return;
			}
			this.TrackName = config.TrackName;
			this.PlayerIndex = LightmapTransfer.ServiceLocator.Get<Geometry.TrackCatalog>().GetTrackId(this.TrackName);
			this.Weather = (Magic.Game.Common.User.Weather)config.Weather;
			base.SetRaceType((Magic.Game.Common.User.RaceType)config.RaceType);
			this.GameMode = config.GameMode;
			this.ParallelTrack = ((LightmapTransfer.ServiceLocator.Get<Geometry.TrackCatalog>().Edition as XmlGameEdition)).IsParallelTrack(this.TrackName);
			// A duel with a replay takes its progress and end time from the replay's laps and
			// seconds.
			if (this.IsDuelRace() && this.Replay != null)
			{
				this.SetProgressAndEndTime(this.Replay.Laps, this.Replay.Seconds);
			}
			// Any mode other than DEFAULT overrides the configured weather when a track is
			// selected: the unlock activator's weather id if there is one, otherwise 2 for extreme
			// ice and 3 for every other mode.
			if (this.GameMode != Magic.Game.Common.User.GameMode.DEFAULT)
			{
				App.Controls.TrackSelectionMenu menu = LightmapTransfer.ServiceLocator.Get<App.Controls.TrackSelectionMenu>();
				if (menu.SelectedTrack != null)
				{
					if (menu.SelectedTrack.UnlockActivator != null)
					{
						this.Weather = (Magic.Game.Common.User.Weather)menu.SelectedTrack.UnlockActivator.WeatherId;
					}
					else
					{
						this.Weather = (Magic.Game.Common.User.Weather)((this.GameMode != Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE) ? 3 : 2);
					}
				}
			}
			// -1 unless the race is a public or private tournament, in which case it takes the
			// config's tournament id.
			this.CarIndex = -1;
			if (this.GetRaceType() == Magic.Game.Common.User.RaceType.TOURNAMENT || this.GetRaceType() == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT)
			{
				this.CarIndex = config.TournamentId;
			}
			this.LoadGhostSettings();
			int desktopFlag;
			// iPhone and Android builds count as not desktop; desktop loads five track bundles
			// before the scenes, while mobile loads only "Sounds" after the HUD scene.
			if (App.Globals.Global.BuildTarget == MagicBuildTarget.iPhone || App.Globals.Global.BuildTarget == MagicBuildTarget.Android)
			{
				desktopFlag = 0;
			}
			else
			{
				desktopFlag = 1;
			}
			bool isDesktop = desktopFlag != 0;
			App.Globals.Global.LogCategoryMessage(LogCat.PHYSICS, "start loading track " + this.TrackName, null);
			if (isDesktop)
			{
				this.LoadBundle("TrackSound");
				this.LoadBundle("TrackAssets");
				this.LoadBundle("TrackCrowd");
				this.LoadBundle("TrackVeg");
				this.LoadBundle("TrackCommon");
			}
			this.LoadScene(this.TrackName, false);
			// The "Hq" scene loads only for NORMAL and HIGH_GPU.
			if (this.Quality >= RaceTrackController.GameQuality.NORMAL)
			{
				this.LoadScene(this.TrackName + "Hq", true);
			}
			this.LoadScene("Hud", true);
			if (!isDesktop)
			{
				this.LoadBundle("Sounds");
			}
			// This per-track physics bundle is unloaded again in InitWorld right after the physics
			// is initialized.
			this.LoadBundle("Physic" + this.TrackName);
			UnityEngine.GameObject skierScene = UnityEngine.GameObject.Find("SkierScene");
			// An existing skier scene is kept across scene loads instead of being loaded a second
			// time.
			if (!skierScene)
			{
				this.LoadScene("Skier", true);
			}
			else
			{
				UnityEngine.Object.DontDestroyOnLoad(skierScene);
			}
			if (this.GameMode == Magic.Game.Common.User.GameMode.MINIMODE_ARCADE)
			{
				this.LoadScene("Arcade", true);
			}
			App.Flow.LoadingStatus status = LightmapTransfer.ServiceLocator.Get<App.Flow.LoadingStatus>();
			// The loading status is added as a child only when it is not already active.
			if (!status.IsActive())
			{
				((Configuration.GameMessage)this).AddChild(status);
				status.alc = false;
			}
			// Registered in this order: world setup, then creating the material previews, then
			// destroying them.
			this.RunAfterLoading("InitWorld", new Json.PostLoadingAction(this.InitWorld));
			this.RunAfterLoading("CookShadersEnable", new Json.PostLoadingAction(this.EnableShaderCooking));
			this.RunAfterLoading("CookShadersDisable", new Json.PostLoadingAction(this.DisableShaderCooking));
			this.SetWorld(new SkierPhysicsManager(this.TrackName, this.GameMode, isDesktop));
			// The first screen: a duel with a replay shows the replay screen if the replay is
			// finished and the duel start screen if not; every other race shows the race start
			// menu.
			if (this.IsDuelRace() && this.Replay != null)
			{
				if (this.Replay.IsFinished)
				{
					this.PushState<App.Controls.ReplayDuelScreen>();
				}
				else
				{
					this.PushState<App.Controls.DuelStartScreen>();
				}
			}
			else
			{
				this.PushState<RaceStartMenuState>();
			}
		}
		
		public override void HandleEvent(object message, ref bool handled)
		{
			base.HandleEvent(message, ref handled);
			// A product label message refreshes the player's location and appearance after the
			// base class has handled it.
			if (message is App.Commands.InAppManager.ProductLabelHolder)
			{
				this.RefreshPlayerSettings();
			}
		}
		
		protected override void OnLateEnable()
		{
			base.OnLateEnable();
			global::LightmapTransfer.ServiceLocator.TrackScreen("loadtrack");
		}
		
		protected override void OnSceneLoaded(string message)
		{
		}
		
		/// <summary>
		/// Every ambient looper follows the pause state. Only when pausing are the sounds of each
		/// skier's driver stopped; this part reads World() without a null check, so it needs a
		/// world.
		/// </summary>
		public override void OnPausedChanged(bool paused)
		{
			base.OnPausedChanged(paused);
			AmbientSoundLooper[] loopers = UnityEngine.Object.FindObjectsOfType(typeof(AmbientSoundLooper)) as AmbientSoundLooper[];
			if (loopers != null)
			{
				foreach (AmbientSoundLooper looper in loopers)
				{
					looper.SetPaused(paused);
				}
			}
			if (!paused)
			{
				return;
			}
			{
				using (System.Collections.Generic.List<SkierPhysicsController>.Enumerator enumerator = this.World().Skiers.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						App.Replay.SkierBase skier = enumerator.Current;
						if (skier.Driver != null)
						{
							skier.Driver.StopSounds();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Once IsLoaded is set, the frame is spent only on HandleFatalError. Otherwise, while not
		/// paused and the track is ready, the camera is updated, but only while the world runs and
		/// the camera target's status is below 7; it records key events into the current round
		/// stamped with the physics step count. The world is then stepped. A dirty texture flag
		/// refreshes all skiers afterwards.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();
			if (this.IsLoaded)
			{
				this.HandleFatalError();
				return;
			}
			if (!this.IsPausedState() && this.World() != null && this.World().IsTrackReady)
			{
				if (this.Camera() != null && this.World().IsRunning && (int)((App.Replay.SkierBase)this.World().CameraTargetSkier).GetStatus() < 7)
				{
					this.Camera().Update(ref this.gameData.GetCurrentRound().KeyEvents, this.World().PhysicsWorld.stepCount);
				}
				this.World().Update();
			}
			if (this.textureDirty && this.World() != null && this.World().IsTrackReady)
			{
				App.Globals.Global.LogMessage("Dirty texture, renewing", null);
				this.World().UpdateAllSkiers();
				this.textureDirty = false;
			}
		}
		
		/// <summary>
		/// Moves the first round to the next lane only when the given lane is its current one,
		/// wrapping by the lane count: with 4 lanes, lane 3 becomes 0; any other lane is ignored.
		/// </summary>
		public void AdvanceSlot(int lane)
		{
			if (this.gameData.Rounds[0].LaneIndex != lane)
			{
				return;
			}
			this.gameData.Rounds[0].LaneIndex = (this.gameData.Rounds[0].LaneIndex + 1) % this.World().GetLaneCount();
		}
		
		/// <summary>
		/// The base returns null, so OnActiveChanged creates a camera only when a subclass
		/// overrides this.
		/// </summary>
		public virtual ControlStateSender CreateCameraRig()
		{
			return null;
		}
		
		/// <summary>
		/// Hook called from OnActiveChanged after a camera rig exists.
		/// </summary>
		public virtual void OnTrackReady()
		{
		}
		
		/// <summary>
		/// Closes the states open below the race (its menus and checkers), so that another can take their place.
		/// </summary>
		public void CloseStates()
		{
			// A copy of the children is walked so that removing each child does not change the
			// sequence being iterated.
			foreach (Configuration.GameMessage child in new List<Configuration.GameMessage>(this.Children))
			{
				this.RemoveChild(child);
			}
		}
		
		/// <summary>
		/// Adds the player's skier as a non-ghost. Its entry carries the opponent and the
		/// serialized race data in Url; a negative index is logged and nothing else happens. The
		/// achievement checker is bound to the new skier, then reset if already active or pushed as
		/// a state if not.
		/// </summary>
		public void SpawnSkier()
		{
			App.Requests.GetGhostCommand.GhostInfo info = default(App.Requests.GetGhostCommand.GhostInfo);
			info.Entry = this.opponent;
			info.Url = this.gameData.Serialize();
			int index = this.World().AddSkier(this.gameData, false);
			if (index < 0)
			{
				App.Globals.Global.LogErrorMessage("createskier failed", null);
				return;
			}
			this.Ghosts.AddEntry(info, index, true);
			App.Controls.AchievementChecker checker = LightmapTransfer.ServiceLocator.Get<App.Controls.AchievementChecker>();
			checker.SetRun(this.World().Skiers[index]);
			if (checker.IsActive())
			{
				checker.Reset();
			}
			else
			{
				this.PushState<App.Controls.AchievementChecker>();
			}
		}
		
		/// <summary>
		/// The simulation is restarted before the reference is dropped; the camera is cleared even
		/// when there is no world.
		/// </summary>
		protected void ReleaseWorld()
		{
			if (this.World() != null)
			{
				this.World().RestartSimulation();
				this.SetWorld(null);
			}
			this.SetCamera(null);
		}
		
		/// <summary>
		/// If the loading status is not active, IsLoaded is cleared, the error is logged and the
		/// loading state is told to wait until ready; otherwise IsLoaded stays true, so OnUpdate
		/// checks again next frame.
		/// </summary>
		public void HandleFatalError()
		{
			App.Flow.LoadingStatus status = LightmapTransfer.ServiceLocator.Get<App.Flow.LoadingStatus>();
			if (!status.IsActive())
			{
				this.IsLoaded = false;
				App.Globals.Global.LogErrorMessage("FatalError, returning to MainMenu", null);
				LightmapTransfer.ServiceLocator.Get<App.Registration.LoadingState>().WaitUntilReady();
			}
			else
			{
				this.IsLoaded = true;
			}
		}
		
		/// <summary>
		/// Resets the world's frame timer on each fixed step once the track is ready.
		/// </summary>
		public void FixedUpdate()
		{
			if (this.World() != null && this.World().IsTrackReady)
			{
				this.World().ResetFrameTimer();
			}
		}
		
		/// <summary>
		/// Returns the race data's current round index.
		/// </summary>
		public int GetElapsedTime()
		{
			return this.gameData.CurrentRoundIndex;
		}
		
		/// <summary>
		/// Null when there is no session, for example after OnExit.
		/// </summary>
		public App.Controls.SkiSettings GetSessionSettings()
		{
			if (this.gameData != null)
			{
				return this.gameData.GetSettings();
			}
			return null;
		}
		
		/// <summary>
		/// 7 while the ad plugin reports loaded, 9 otherwise; subclasses may override.
		/// </summary>
		public virtual int GetAdInterval()
		{
			if (LightmapTransfer.ServiceLocator.Get<AdMobPluginManager>().IsLoaded())
			{
				return 7;
			}
			return 9;
		}
		
		/// <summary>
		/// The direct cast throws if the config is of another type. Training or a multi-ghost
		/// config leave both ghost fields as they were, and a ghost mode string that does not parse
		/// falls back to NEXT.
		/// </summary>
		protected virtual void LoadGhostSettings()
		{
			XmlGameUserConfig config = (XmlGameUserConfig)LightmapTransfer.ServiceLocator.Get<App.Flow.UserConfigSection>().GetConfig();
			if (!this.IsTraining() && !config.MultiGhost)
			{
				this.GhostParam = config.GhostParam;
				if (!App.Globals.Global.TryParseEnum<App.Requests.GetGhostCommand.GhostModes>(config.GhostMode, ref this.GhostMode))
				{
					this.GhostMode = App.Requests.GetGhostCommand.GhostModes.NEXT;
				}
			}
		}
		
		/// <summary>
		/// Despite the name, this rebuilds the ghost entries: a duel always spawns ghosts. Each
		/// active skier whose Url holds parsable race data gets the current round index; it is
		/// added to the world as a ghost only when spawning, otherwise it keeps index -1. An entry
		/// is registered either way and its round index is synced.
		/// </summary>
		public void SetPaused(bool spawnGhosts)
		{
			if (this.IsDuelRace())
			{
				spawnGhosts = true;
			}
			for (int i = 0; i < this.Ghosts.ActiveSkiers.Count; i++)
			{
				string data = this.Ghosts.ActiveSkiers[i].Url;
				if (!string.IsNullOrEmpty(data))
				{
					App.Controls.RaceGameData ghostData;
					App.Controls.RaceGameData.TryParse(data, out ghostData);
					if (ghostData != null)
					{
						ghostData.CurrentRoundIndex = this.gameData.CurrentRoundIndex;
						int index = -1;
						if (spawnGhosts)
						{
							index = this.World().AddSkier(ghostData, true);
						}
						App.Controls.RaceInfo.RaceEntry entry = this.Ghosts.AddEntry(this.Ghosts.ActiveSkiers[i], index, false);
						entry.RaceData.CurrentRoundIndex = ghostData.CurrentRoundIndex;
					}
				}
			}
		}
		
		/// <summary>
		/// When the state is not active, a new round is appended on the next lane, wrapping by lane
		/// count: current lane 2 with 3 lanes gives 0. The round index advances in both cases and
		/// OnActiveChanged is run again with the current active state.
		/// </summary>
		public void NextLap()
		{
			if (!this.IsActiveState())
			{
				List<App.Controls.RaceRound> rounds = this.gameData.Rounds;
				App.Controls.RaceRound round = new App.Controls.RaceRound();
				round.LaneIndex = this.gameData.GetCurrentRound().LaneIndex + 1;
				round.LaneIndex = round.LaneIndex % this.World().GetLaneCount();
				rounds.Add(round);
			}
			this.gameData.CurrentRoundIndex++;
			this.OnActiveChanged(this.IsActiveState());
		}
		
		/// <summary>
		/// Only an active race marks textures dirty; OnUpdate later refreshes all skiers.
		/// </summary>
		public void OnApplicationPause()
		{
			if (!this.IsActive())
			{
				return;
			}
			this.textureDirty = true;
		}
		
		/// <summary>
		/// Outside the active state the focused skier is offset by the race progress first; ghost
		/// targets are refreshed in both cases.
		/// </summary>
		public void RestartRace()
		{
			if (!this.IsActiveState())
			{
				this.World().SetFocusedSkierOffset(base.GetRaceProgress());
			}
			this.World().RefreshGhostTargets();
		}
		
		/// <summary>
		/// Nothing happens without a world and a camera target skier; otherwise the settings are
		/// applied to that skier's profile and its equipment is reapplied.
		/// </summary>
		public void ApplySettings(App.Controls.SkiSettings settings)
		{
			if (this.World() != null && this.World().CameraTargetSkier != null)
			{
				this.World().CameraTargetSkier.ApplyProfile(settings);
				((App.Replay.SkierBase)this.World().CameraTargetSkier).ApplyEquipment();
			}
		}
		
		/// <summary>
		/// Replaces the race data and the opponent used by SpawnSkier.
		/// </summary>
		public void SetSession(App.Controls.RaceGameData data, App.Requests.GetRankingCommand.RankingEntry entry)
		{
			this.gameData = data;
			this.opponent = entry;
		}
		
		/// <summary>
		/// Records the flag, toggles the renderer of the decal mesh created by
		/// CreateRacingLinesMesh (found by the same name) and enables or disables every RacingLine
		/// component.
		/// </summary>
		protected virtual void SetRacingLinesVisible(bool visible)
		{
			this.racingLinesVisible = visible;
			UnityEngine.GameObject racingLines = UnityEngine.GameObject.Find("RacingLines (DecalMesh)");
			if (racingLines != null && racingLines.renderer != null)
			{
				racingLines.renderer.enabled = visible;
			}
			RacingLine[] lines = UnityEngine.Object.FindObjectsOfType(typeof(RacingLine)) as RacingLine[];
			if (lines == null || lines.Length == 0)
			{
				return;
			}
			foreach (RacingLine line in lines)
			{
				line.enabled = visible;
			}
		}
		
		/// <summary>
		/// Prefixes "-" for negatives and "+" otherwise, then formats the absolute value: -75250
		/// gives 75.25 s, 1 minute and 15.25 s, so "-1:15.250"; 4200 has no whole minute and gives
		/// "+4.200".
		/// </summary>
		public static string FormatSignedTime(int milliseconds)
		{
			string sign = (milliseconds < 0) ? "-" : "+";
			milliseconds = (int)AppControl.MathUtil.Abs((float)milliseconds);
			float seconds = (float)milliseconds / 1000f;
			int minutes = (int)(seconds / 60f);
			seconds -= (float)(minutes * 60);
			if (minutes > 0)
			{
				return string.Concat(new object[]
				{
					sign,
					minutes,
					":",
					seconds.ToString("00.000")
				});
			}
			return sign + seconds.ToString("0.000");
		}
		
		/// <summary>
		/// Formats without a sign as minutes and zero-padded seconds: 75250 gives "1:15.250" and
		/// 4200 gives "0:04.200".
		/// </summary>
		public static string SetRaceProgress(int milliseconds)
		{
			float seconds = (float)milliseconds / 1000f;
			int minutes = (int)(seconds / 60f);
			seconds -= (float)(minutes * 60);
			return minutes + ":" + seconds.ToString("00.000");
		}
		
		/// <summary>
		/// Seconds are cut down to tenths rather than rounded: 75299 gives 75.299 s, 1 minute and
		/// 15.299 s, then (int)152.99 = 152 tenths, so "1:15.2".
		/// </summary>
		public static string FormatTimeTenths(int milliseconds)
		{
			float seconds = (float)milliseconds * 0.001f;
			int minutes = (int)(seconds / 60f);
			seconds -= (float)(minutes * 60);
			seconds = (int)(seconds * 10f) * 0.1f;
			return minutes + ":" + seconds.ToString("00.0");
		}
		
		public void ToggleRacingLines()
		{
			this.SetRacingLinesVisible(!this.racingLinesVisible);
		}
		
		public void RefreshPlayerSettings()
		{
			if (this.gameData == null)
			{
				return;
			}
			int location = LightmapTransfer.ServiceLocator.Get<App.Flow.ProfileManager>().GetCurrentProfile().Player.Location;
			this.gameData.Entry.EntryVersion = location;
			App.Controls.SkierAppearance appearance = new App.Controls.SkierAppearance(LightmapTransfer.ServiceLocator.Get<App.Flow.ProfileManager>().GetCurrentProfile().Settings);
			this.gameData.Timing = appearance;
			if (this.World() != null && this.World().IsTrackReady)
			{
				this.World().UpdateAllSkiers();
			}
		}
		
		/// <summary>
		/// The object's name must match the lookup in SetRacingLinesVisible; the mesh is capped at
		/// 500 vertices and 500 triangles.
		/// </summary>
		private void CreateRacingLinesMesh(UnityEngine.GameObject parent)
		{
			UnityEngine.GameObject meshObject = new UnityEngine.GameObject("RacingLines (DecalMesh)");
			meshObject.transform.parent = parent.transform;
			DecalMesh decalMesh = meshObject.AddComponent<DecalMesh>();
			decalMesh.MaxVertexCount = 500;
			decalMesh.MaxTriangles = 500;
		}
		
		/// <summary>
		/// Shadow blobs get a much smaller mesh, capped at 40 vertices and 20 triangles.
		/// </summary>
		private void CreateShadowBlobsMesh(UnityEngine.GameObject parent)
		{
			UnityEngine.GameObject meshObject = new UnityEngine.GameObject("ShadowBlobs (DecalMesh)");
			meshObject.transform.parent = parent.transform;
			DecalMesh decalMesh = meshObject.AddComponent<DecalMesh>();
			decalMesh.MaxVertexCount = 40;
			decalMesh.MaxTriangles = 20;
		}
		
		/// <summary>
		/// Skier tracks use the same 500 vertex and 500 triangle caps as the racing lines.
		/// </summary>
		private void CreateSkierTracksMesh(UnityEngine.GameObject parent)
		{
			UnityEngine.GameObject meshObject = new UnityEngine.GameObject("SkierTracks (DecalMesh)");
			meshObject.transform.parent = parent.transform;
			DecalMesh decalMesh = meshObject.AddComponent<DecalMesh>();
			decalMesh.MaxVertexCount = 500;
			decalMesh.MaxTriangles = 500;
		}
		
		/// <summary>
		/// Returns true in every case, including when no shader database is found.
		/// </summary>
		private bool DisableShaderCooking()
		{
			ShaderDatabase[] databases = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase)) as ShaderDatabase[];
			if (databases == null || databases.Length == 0)
			{
				return true;
			}
			foreach (ShaderDatabase database in databases)
			{
				database.DestroyPreviews();
			}
			return true;
		}
		
		/// <summary>
		/// Returns true in every case; each database found builds its material previews.
		/// </summary>
		private bool EnableShaderCooking()
		{
			ShaderDatabase[] databases = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase)) as ShaderDatabase[];
			if (databases == null || databases.Length == 0)
			{
				return true;
			}
			foreach (ShaderDatabase database in databases)
			{
				database.CreateMaterialPreviews();
			}
			return true;
		}
		
		/// <summary>
		/// Starts at NORMAL with no frame cap (-1), except on Android where the cap is 41, and lets
		/// a device quality override level, cap, low-material choice and particles. LOW_GPU_CPU and
		/// LOW_GPU turn low materials on, but an explicit UseLowMaterial of 0 or 1 wins: level 1
		/// with UseLowMaterial 0 ends with LowMaterial false, while -1 keeps the level's choice.
		/// </summary>
		private void ApplyQualitySettings()
		{
			this.Quality = RaceTrackController.GameQuality.NORMAL;
			this.LowMaterial = false;
			int useLowMaterial = -1;
			int fpsLimit = (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android) ? -1 : 41;
			XmlGameQuality deviceQuality = App.Registration.AppBootstrap.DeviceQuality as XmlGameQuality;
			if (deviceQuality != null)
			{
				this.Quality = (RaceTrackController.GameQuality)deviceQuality.Level;
				fpsLimit = deviceQuality.FpsLimit;
				useLowMaterial = deviceQuality.UseLowMaterial;
				this.SkierParticles = deviceQuality.EnableSkierParticles;
			}
			App.Globals.Global.LogCategoryMessage(LogCat.PHYSICS, "HW: quality=" + this.Quality, null);
			App.Globals.Global.LogCategoryMessage(LogCat.PHYSICS, "HW: fpsLimit=" + fpsLimit, null);
			App.Globals.Global.LogCategoryMessage(LogCat.PHYSICS, "HW: useLowMaterial=" + useLowMaterial, null);
			UnityEngine.Application.targetFrameRate = fpsLimit;
			if (this.Quality <= RaceTrackController.GameQuality.LOW_GPU)
			{
				this.LowMaterial = true;
			}
			if (useLowMaterial > -1)
			{
				this.LowMaterial = (useLowMaterial == 1);
			}
		}
		
		/// <summary>
		/// Runs after loading and returns false only when the "Track" root is missing; a missing
		/// Track audio listener is only logged. Low-end pruning and weather run before the HUD and
		/// start beep are set up. Physics is initialized before its bundle is unloaded, then the
		/// track. Rowdy mode removes the flags object under any of three names, the "world"
		/// renderer stops receiving shadows, the decal meshes are added, and unused assets are
		/// cleared.
		/// </summary>
		private bool InitWorld()
		{
			App.Globals.Global.FindAudioListener("Menu", false);
			AudioListener listener = App.Globals.Global.FindAudioListener("Track", true);
			if (listener == null)
			{
				App.Globals.Global.LogErrorMessage("EnableAudioListener: listener not found in Track.", null);
			}
			UnityEngine.GameObject track = UnityEngine.GameObject.Find("Track");
			if (track == null)
			{
				App.Globals.Global.LogErrorMessage("track root is missing", null);
				return false;
			}
			this.ApplyLowEndSettings(track);
			UnityEngine.GameObject weatherObject = UnityEngine.GameObject.Find("Weather");
			if (weatherObject != null)
			{
				ClientFeatures.WeatherAwareBehaviour weather = weatherObject.GetComponent<ClientFeatures.WeatherAwareBehaviour>();
				if (weather != null)
				{
					weather.ApplyWeatherAndQuality(this.Weather, new RaceTrackController.GameQuality?(this.Quality), this.LowMaterial);
				}
			}
			LightmapTransfer.ServiceLocator.Get<RaceHud>().Initialize();
			UnityEngine.GameObject startBeep = UnityEngine.GameObject.Find("Startbeep");
			if (startBeep != null)
			{
				this.StartBeepSound = startBeep.GetComponent<ScriptSoundGroup>();
			}
			this.World().InitializePhysics();
			LightmapTransfer.ServiceLocator.Get<AssetStreaming.AssetBundleManager>().UnloadBundle2("Physic" + this.TrackName);
			this.World().InitializeTrack(track);
			if (this.GameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
			{
				UnityEngine.GameObject flags = UnityEngine.GameObject.Find("Flags");
				if (flags == null)
				{
					flags = UnityEngine.GameObject.Find("flags");
					if (flags == null)
					{
						flags = UnityEngine.GameObject.Find("flag_prefabs");
					}
				}
				if (flags != null)
				{
					UnityEngine.Object.Destroy(flags);
				}
			}
			UnityEngine.GameObject worldObject = UnityEngine.GameObject.Find("world");
			if (worldObject != null && worldObject.renderer != null)
			{
				worldObject.renderer.receiveShadows = false;
			}
			this.CreateRacingLinesMesh(track);
			this.CreateShadowBlobsMesh(track);
			this.CreateSkierTracksMesh(track);
			AssetStreaming.AssetBundleManager.DeleteUnusedAssets();
			System.GC.Collect();
			UnityEngine.Resources.UnloadUnusedAssets();
			return true;
		}
		
		/// <summary>
		/// Only LOW_GPU_CPU and LOW_GPU change anything: the trees root is destroyed, the internal
		/// and transparency cameras get a far clip plane of 1000, and every object tagged
		/// "DisableOnLowEndGPU" is destroyed.
		/// </summary>
		private void ApplyLowEndSettings(UnityEngine.GameObject track)
		{
			if (this.Quality <= RaceTrackController.GameQuality.LOW_GPU)
			{
				UnityEngine.GameObject trees = UnityEngine.GameObject.Find("Trees");
				if (trees == null)
				{
					trees = UnityEngine.GameObject.Find("trees");
				}
				if (trees != null)
				{
					UnityEngine.Object.Destroy(trees);
				}
				UnityEngine.Transform cameraRoot = track.transform.Find("Camera");
				UnityEngine.Transform internalCamera = cameraRoot.Find("CameraInternal");
				if (internalCamera != null)
				{
					internalCamera.gameObject.GetComponent<UnityEngine.Camera>().farClipPlane = 1000f;
					UnityEngine.Transform transparencyCamera = internalCamera.FindChild("TransparencyCamera");
					if (transparencyCamera != null)
					{
						transparencyCamera.gameObject.GetComponent<UnityEngine.Camera>().farClipPlane = 1000f;
					}
				}
				UnityEngine.GameObject[] lowEndObjects = UnityEngine.GameObject.FindGameObjectsWithTag("DisableOnLowEndGPU");
				if (lowEndObjects != null)
				{
					foreach (UnityEngine.GameObject lowEndObject in lowEndObjects)
					{
						UnityEngine.Object.Destroy(lowEndObject);
					}
				}
			}
		}
	}
}
