/*
 * Race controller that creates a ControlSchemeInput as its input source. Once the track is ready,
 * it passes the current scheme to the HUD, which builds the matching widget. The scheme then gets
 * that widget as TouchControls for its thumb bounds, which is null when the widget is another
 * type. Racing lines are always requested hidden, whatever flag is passed.
 */
namespace App.Screens
{
	using AmbientAudio;
	using App.Controls;
	using LightmapTransfer;
	
	public class RaceSession : RaceTrackController
	{
		public override ControlStateSender CreateCameraRig()
		{
			ControlSchemeInput input = new ControlSchemeInput();
			return input;
		}
		
		public override void OnTrackReady()
		{
			ControlSchemeInput controlMechanism = this.Camera() as ControlSchemeInput;
			// OnRaceEvent must run before SetThumbBounds because it is what creates the Widget
			// read on the next line.
			ServiceLocator.Get<global::AmbientAudio.RaceHud>().OnRaceEvent(controlMechanism.GetCurrentScheme());
			
			controlMechanism.GetCurrentScheme().SetThumbBounds(ServiceLocator.Get<global::AmbientAudio.RaceHud>().Widget as TouchControls);
		}
		
		protected override void SetRacingLinesVisible(bool flag)
		{
			base.SetRacingLinesVisible(false);
		}
	}
}
