/*
 * Shows the "StateMenuAgb" GUI with scrollable text and an accept toggle that gates the Next
 * button. OnEnter registers the screen on the MenuStack, loads the GUI, wires the buttons and
 * starts with Next disabled. OnExit pops it from the stack again. Back returns to SignupMenuState,
 * and Next opens RegistrationMenu in editing mode.
 */
using Magic.Game.Common;

namespace App.Flow
{
	public class AgbScreen : LightmapTransfer.ServiceLocator
	{
		public Magic.Gui.Unity.Controls.Button ButtonAccept;

		public Magic.Gui.Unity.Controls.Button ButtonBack;

		public Magic.Gui.Unity.Controls.Button ButtonNext;

		public Magic.Gui.Unity.Controls.Canvas CanvasContent;

		/// <summary>
		/// OnEnter and OnUpdate test this field for null, so the screen still works when it is
		/// absent and scrolling is simply skipped.
		/// </summary>
		[Configuration.Platform(new MagicPlatform[0])]
		public Magic.Gui.Unity.Controls.Canvas CanvasText;

		public Magic.Gui.Unity.Controls.Image ImageAccepted;

		public Magic.Gui.Unity.Controls.Image ImageDeclined;

		/// <summary>
		/// Stays null when CanvasText is missing, which is why every use checks it first.
		/// </summary>
		Client.Network.InertialSwipe swipe;

		public override void OnExit()
		{
			Get<Geometry.MenuStack>().Pop(this);
			base.OnExit();
		}

		public override void OnEnter()
		{
			base.OnEnter();
			Get<Geometry.MenuStack>().Push(this);

			// The GUI must be loaded before the lines below, because they dereference the button
			// and image fields right away.
			BlocksInput = true; SetScreenState(Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateMenuAgb", null));
			GetScreenState().LayoutChanged = OnLayoutChanged;
			if (CanvasText != null) swipe = new Client.Network.InertialSwipe(CanvasText, Client.Network.SwipeBase.SwipeAxis.Vertical);
			ButtonBack.OnClick = OnBackClicked;
			ButtonNext.OnClick = OnNextClicked;
			ImageAccepted.isVisible = false;
			ImageDeclined.isVisible = true;
			ButtonAccept.OnClick = OnAcceptClicked;
			// Next starts disabled, so the user has to press Accept at least once before they can
			// continue.
			ButtonNext.SetEnabled(false);
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			// Scrolling advances only while the content canvas is shown and no transition is
			// running.
			if (swipe != null && CanvasContent != null && CanvasContent.isVisible && !IsTransitioning()) swipe.Update();
		}

		void OnLayoutChanged()
		{
			if (swipe != null) swipe.Activate();
		}

		void OnBackClicked(Magic.Gui.Unity.Controls.Button pgui)
		{
			ChangeState<App.Registration.SignupMenuState>();
		}

		void OnNextClicked(Magic.Gui.Unity.Controls.Button pgui)
		{
			Get<App.Registration.RegistrationMenu>().IsEditing = true;
			ChangeState<App.Registration.RegistrationMenu>();
		}

		void OnAcceptClicked(Magic.Gui.Unity.Controls.Button pgui)
		{
			Magic.Gui.Unity.Controls.Image i = ImageAccepted;
			// Accept works as a toggle driven by Next's current state. On the first press Next is
			// disabled, so enable is true: Next becomes enabled and the accepted image is shown. A
			// second press reverses both.
			bool enable = !((Magic.Gui.Unity.Controls.Control)ButtonNext).IsEffectivelyEnabled(); ButtonNext.SetEnabled(enable); i.isVisible = enable;
			// Keeps the two images mutually exclusive, mirroring the accepted image.
			ImageDeclined.isVisible = !ImageAccepted.isVisible;
		}
	}
}
