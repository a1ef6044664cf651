/*
 * Builds a scripted run as an ordered array of timed checks, each tied to a screen or service
 * type, that press named buttons, run delegates, type registration data and add loading-time, FPS
 * and memory entries under SC track prefixes. The script goes through the startup dialogs, steps
 * through the options, runs three weather rounds of training on three tracks, registers a user,
 * runs three online races, then leaves through escape and confirm. IsKnownError is a separate
 * check that matches a log message against a fixed list of text fragments.
 */
using AmbientAudio;
using App.Achievements;
using App.Controls;
using App.Flow;
using App.Globals;
using App.Registration;
using Client.Network;
using Configuration;
using HasOffers;
using LightmapTransfer;

namespace App.Screens
{

	/// <summary>
	/// Holds no fields, so every CreateButtons call builds a new array and new delegates.
	/// </summary>
	public class ButtonCatalog : ScreenButtonProvider
	{
		#region Implementation
		/// <summary>
		/// Nothing to set up; all the work happens per call in CreateButtons.
		/// </summary>
		public ButtonCatalog()
		{

		}

		/// <summary>
		/// Array order is run order, so inserting or removing an entry shifts every later step.
		/// Each entry's type argument names the screen or service it acts on. Every entry passes
		/// 20f as its last argument, so changing one step's value leaves the others alone. context
		/// is read only while the array is built, so the nickname, password and email are taken
		/// once per call.
		/// </summary>
		public override TimedCheck[] CreateButtons(ButtonContext context)
		{
			// A method-group delegate evaluates its target when it is created.
			// ServiceLocator.Get<RaceReporter>() therefore runs once, while CreateButtons
			// executes, and all three finishRace steps call that same instance. The lambdas on the
			// following lines instead call ServiceLocator.Get each time they run, so they pick up
			// whatever instance is registered at that moment.
			System.Action finishRace = new System.Action(ServiceLocator.Get<RaceReporter>().FinishRace);
			// Looks up ExchangeService again on every invocation and always passes null to
			// Request; this one delegate instance is shared by every exchange step.
			System.Action requestExchange = () => ServiceLocator.Get<ExchangeService>().Request(null);
			// Does nothing when run; the ActionTrigger steps that use it sit on
			// TrackSelectionMenu, mostly right after a Back from RaceStartMenuState.
			System.Action noAction = () => { };
			// Script order: server check, License and Location OK, a health reset, then options
			// with ButtonLanguage pressed five times, Vibration once, and Music and Sound twice
			// each. Wen, Bor and Gro each get three weather rounds of ButtonWeather, exchange,
			// ButtonTraining. The first two rounds end with a Back, but the third runs loading
			// time, Start, tap, FPS, Escape, memory, health reset and two Backs. Registration
			// reuses the password for the confirm field. Three Gro online races each call
			// finishRace, then press Replay and Back on DisqualifiedScreen. Menu memory, a
			// DelayTrigger with 11f, a broadcast EscapeKeyCommand and Confirm OK end it.
			return new TimedCheck[] {
				new ServerAvailabilityCheck(),
				new ButtonTrigger(typeof(LicenseState), "ButtonOk", string.Empty, 20f),
				new ButtonTrigger(typeof(LocationState), "ButtonOk", string.Empty, 20f),
				new ActionTrigger(typeof(SkiEconomy), () => ServiceLocator.Get<SkiEconomy>().ResetHealth(), " ski: set full health", 20f),
				new ButtonTrigger(typeof(MainMenuScreen), "ButtonToggleUserMenu", "Open Bar Menu", 20f),
				new ButtonTrigger(typeof(MainMenuScreen), "ButtonSettings", "Options", 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonLanguage", string.Empty, 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonLanguage", string.Empty, 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonLanguage", string.Empty, 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonLanguage", string.Empty, 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonLanguage", string.Empty, 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonVibration", string.Empty, 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonMusic", string.Empty, 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonMusic", string.Empty, 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonSound", string.Empty, 20f),
				new ButtonTrigger(typeof(PlainAvatarOptions), "ButtonSound", string.Empty, 20f),
				new ButtonTrigger(typeof(MainMenuScreen), "ButtonBack", string.Empty, 20f),
				new ButtonTrigger(typeof(MainMenuScreen), "ButtonModeDefault", "Kiz sun training & start menu settings", 20f),
				new ButtonPressAction(typeof(TrackSelectionMenu), "ButtonSwipeLess", "Kiz sun training", 20f),
				new ButtonPressAction(typeof(TrackSelectionMenu), "ButtonSwipeLess", "Kiz sun training", 20f),
				new ButtonPressAction(typeof(TrackSelectionMenu), "ButtonSwipeLess", "Wen sun training", 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonTraining", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", "Wen snow training", 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonTraining", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", "Wen ice training", 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonTraining", string.Empty, 20f),
				new LoadingTimeEntry(typeof(RaceStartMenuState), "SC.WEN.", "Wengen Loading Time", 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonStart", string.Empty, 20f),
				new KeyPressAction(typeof(RaceReporter), UnityEngine.KeyCode.None, "WenStartTap", 20f),
				new FpsTrigger(typeof(RaceReporter), 5f, "SC.WEN.", "WenStartMenuFPS", 20f),
				new KeyPressAction(typeof(RaceReporter), UnityEngine.KeyCode.Escape, "WenEscapePressed", 20f),
				new MemoryEntry(typeof(MemoryScreen), "SC.WEN.", "Wen Memory", 20f),
				new ActionTrigger(typeof(SkiEconomy), () => ServiceLocator.Get<SkiEconomy>().ResetHealth(), " ski: set full health", 20f),
				new ButtonTrigger(typeof(MemoryScreen), "ButtonBack", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonPressAction(typeof(TrackSelectionMenu), "ButtonSwipeLess", "Bor sun training", 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonTraining", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", "Bor snow training", 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonTraining", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", "Bor ice training", 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonTraining", string.Empty, 20f),
				new LoadingTimeEntry(typeof(RaceStartMenuState), "SC.BOR.", "Bormio Loading Time", 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonStart", string.Empty, 20f),
				new KeyPressAction(typeof(RaceReporter), UnityEngine.KeyCode.None, "BorStartTap", 20f),
				new FpsTrigger(typeof(RaceReporter), 5f, "SC.BOR.", "BorStartMenuFPS", 20f),
				new KeyPressAction(typeof(RaceReporter), UnityEngine.KeyCode.Escape, "BorEscapePressed", 20f),
				new MemoryEntry(typeof(MemoryScreen), "SC.BOR.", "Bor Memory", 20f),
				new ActionTrigger(typeof(SkiEconomy), () => ServiceLocator.Get<SkiEconomy>().ResetHealth(), " ski: set full health", 20f),
				new ButtonTrigger(typeof(MemoryScreen), "ButtonBack", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonPressAction(typeof(TrackSelectionMenu), "ButtonSwipeLess", "Gro sun training", 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonTraining", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", "Gro snow training", 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonTraining", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", "Gro ice training", 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonTraining", string.Empty, 20f),
				new LoadingTimeEntry(typeof(RaceStartMenuState), "SC.GRO.", "Gröden Loading Time", 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonStart", string.Empty, 20f),
				new KeyPressAction(typeof(RaceReporter), UnityEngine.KeyCode.None, "GroStartTap", 20f),
				new FpsTrigger(typeof(RaceReporter), 5f, "SC.GRO.", "GroStartMenuFPS", 20f),
				new KeyPressAction(typeof(RaceReporter), UnityEngine.KeyCode.Escape, "GroEscapePressed", 20f),
				new MemoryEntry(typeof(MemoryScreen), "SC.GRO.", "Gro Memory", 20f),
				new ActionTrigger(typeof(SkiEconomy), () => ServiceLocator.Get<SkiEconomy>().ResetHealth(), " ski: set full health", 20f),
				new ButtonTrigger(typeof(MemoryScreen), "ButtonBack", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonQualification", "Registration", 20f),
				new ButtonTrigger(typeof(SignupMenuState), "ButtonRegister", string.Empty, 20f),
				new ButtonTrigger(typeof(AgbScreen), "ButtonAccept", string.Empty, 20f),
				new ButtonTrigger(typeof(AgbScreen), "ButtonNext", string.Empty, 20f),
				new TextInputAction(typeof(RegistrationMenu), "TextInputNickname", context.GetNickname(), string.Empty, 20f),
				new TextInputAction(typeof(RegistrationMenu), "TextInputPassword", context.GetPassword(), string.Empty, 20f),
				new TextInputAction(typeof(RegistrationMenu), "TextInputConfirm", context.GetPassword(), string.Empty, 20f),
				new TextInputAction(typeof(RegistrationMenu), "TextInputEmail", context.GetEmail(), string.Empty, 20f),
				new ButtonTrigger(typeof(BasicRegistrationMenu), "ButtonNext", string.Empty, 20f),
				new ButtonTrigger(typeof(BonusMessageState), "ButtonCancel", string.Empty, 20f),
				new ButtonTrigger(typeof(ActiveResultDialog), "ButtonOk", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonStart", "Gro sun online", 20f),
				new ActionTrigger(typeof(RaceReporter), finishRace, string.Empty, 20f),
				new ButtonTrigger(typeof(DisqualifiedScreen), "ButtonReplay", string.Empty, 20f),
				new ButtonTrigger(typeof(DisqualifiedScreen), "ButtonBack", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", "Gro snow online", 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonQualification", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonStart", string.Empty, 20f),
				new ActionTrigger(typeof(RaceReporter), finishRace, string.Empty, 20f),
				new ButtonTrigger(typeof(DisqualifiedScreen), "ButtonReplay", string.Empty, 20f),
				new ButtonTrigger(typeof(DisqualifiedScreen), "ButtonBack", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonWeather", "Gro ice online", 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), requestExchange, string.Empty, 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonQualification", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonStart", string.Empty, 20f),
				new ActionTrigger(typeof(RaceReporter), finishRace, string.Empty, 20f),
				new ButtonTrigger(typeof(DisqualifiedScreen), "ButtonReplay", string.Empty, 20f),
				new ButtonTrigger(typeof(DisqualifiedScreen), "ButtonBack", string.Empty, 20f),
				new ButtonTrigger(typeof(RaceStartMenuState), "ButtonBack", string.Empty, 20f),
				new ActionTrigger(typeof(TrackSelectionMenu), noAction, string.Empty, 20f),
				new MemoryEntry(typeof(TrackSelectionMenu), "SC.MENU.", "Menu Track Selection Memory", 20f),
				new ButtonTrigger(typeof(TrackSelectionMenu), "ButtonBack", string.Empty, 20f),
				new DelayTrigger(typeof(MainMenuScreen), 11f, string.Empty, 20f),
				new ActionTrigger(typeof(MainMenuScreen), () => GameMessage.Broadcast(new EscapeKeyCommand(), true), string.Empty, 20f),
				new ButtonTrigger(typeof(ConfirmState), "ButtonOk", string.Empty, 20f)
			};
		}

		/// <summary>
		/// Returns true when message contains any one of eleven fixed fragments. These cover string
		/// parsing, number overflow, protobuf exceptions, ghost skier creation, physics sync,
		/// missing detail or colorblend textures, and banner or adgroup lookups.
		/// </summary>
		public override bool IsKnownError(string message)
		{
			// Each test uses string.Contains, which is ordinal and case-sensitive, and || stops at
			// the first hit. For example, "Number overflow. in reader" returns true on the second
			// test, but "number overflow" matches nothing and returns false. "X=" is the shortest
			// fragment and matches those two characters anywhere, such as "Pos X=12 Y=3". An empty
			// message returns false. A null message throws NullReferenceException on the first
			// Contains.
			return message.Contains("CreateFromString failed.") || message.Contains("Number overflow.") || message.Contains("Exception of type 'ProtoBuf.ProtoException' was thrown.") || message.Contains("CreateSkier: ghost could not be created, invalid ski data") || message.Contains("X=") || message.Contains("Physic is asynchron!") || message.Contains("There is no DetailTexture with index") || message.Contains("There is no ColorblendTexture with index") || message.Contains("error, no banner found for non-removeable slot") || message.Contains("could not find bannerId for group") || message.Contains("error, adgroup for slot -1 is null");
		}

		#endregion
	}
}
