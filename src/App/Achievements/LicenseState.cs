/*
 * Shows a license text screen and saves the user's acceptance to the user config before moving on.
 * OnEnter skips straight to the next state when the localized text is empty. Otherwise it pushes
 * itself on the menu stack, loads the GUI and creates a vertical swipe over the text, which the
 * layout callback activates and OnUpdate drives. OnExit pops the menu stack.
 */
using App.Flow;
using App.Globals;
using Client.Network;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Achievements {
	public class LicenseState: ServiceLocator {
		public Button ButtonOk;
		public Canvas CanvasContent;
		public Canvas CanvasText;
		private InertialSwipe swipe;

		public
		override void OnExit() {
			Get<MenuStack>().Pop(this);
			base.OnExit();
		}

		public
		override void OnEnter() {
			base.OnEnter();

			string text = Localization.GetOrDefault("StateGameMenuLicense.TextLicense", string.Empty);
			// With no license text there is nothing to accept, so no GUI is loaded and the swipe
			// stays null.
			if(string.IsNullOrEmpty(text)) {
				NextState();
				return;
			}

			this.BlocksInput = true;

			Get<MenuStack>().Push(this);

			SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameMenuLicense", null));

			((Control)GetScreenState()).LayoutChanged = OnShown;
			
			swipe = new InertialSwipe(CanvasText, SwipeBase.SwipeAxis.Vertical);

			ButtonOk.OnClick = OnOkClicked;
		}

		public
		override void OnUpdate() {
			base.OnUpdate();
			// Swipe input is processed only while the content is visible and no transition is
			// running.
			if(swipe != null && CanvasContent != null && CanvasContent.isVisible && !IsTransitioning()) {
				swipe.Update();
			}
		}

		private
		void AcceptLicense() {
			XmlGameUserConfig config = (XmlGameUserConfig)Get<UserConfigSection>().GetConfig();
			config.AcceptedLicense = true;
			// The flag is saved before advancing, so acceptance persists.
			Get<UserConfigSection>().Save();

			NextState();
		}

		protected
		void OnShown() {
			swipe.Activate();
		}

		private
		void OnOkClicked(Button button) {
			AcceptLicense();
		}
	}
}
