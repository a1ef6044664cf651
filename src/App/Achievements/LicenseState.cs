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
		override void Exit() {
			am<MenuStack>().Pop(this);
			base.Exit();
		}

		public
		override void Enter() {
			base.Enter();

			string text = Localization.a("StateGameMenuLicense.TextLicense", string.Empty);
			if(string.IsNullOrEmpty(text)) {
				aR();
				return;
			}

			this.abu = true;

			am<MenuStack>().Push(this);

			a((ScreenState)GuiReader.LoadGui(this, "StateGameMenuLicense", null));

			((Control)aj()).LayoutChanged = OnShown;
			
			swipe = new InertialSwipe(CanvasText, SwipeBase.SwipeAxis.Vertical);

			ButtonOk.OnClick = OnOkClicked;
		}

		public
		override void Tick() {
			base.Tick();
			if(swipe != null && CanvasContent != null && CanvasContent.isVisible && !aa()) {
				swipe.Update();
			}
		}

		private
		void AcceptLicense() {
			XmlGameUserConfig config = (XmlGameUserConfig)am<UserConfigSection>().aC();
			config.AcceptedLicense = true;
			am<UserConfigSection>().ac();

			aR();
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
