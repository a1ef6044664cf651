/*
 * Shows a modal yes/no screen and records which button ended it. OnEnter loads the "StateConfirm"
 * GUI, registers the state on the MenuStack and routes both buttons to one handler; OnExit
 * unregisters it again. After the flow moves on, callers read the answer through IsConfirmed.
 */
namespace App.Flow {
	using System;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using App.Globals;
	using Configuration;
	using Geometry;
	using LightmapTransfer;

	public class ConfirmState : ServiceLocator {
        [PlatformAttribute(new MagicPlatform[0])]
        public Image ImageBackground;
        public Button ButtonCancel;
        public Button ButtonOk;
        public Text Text;

        private bool confirmed;

		public bool IsConfirmed()
        {
            return confirmed;
		}

		private void SetConfirmed(bool value)
        {
            confirmed = value;
		}

		public override void OnExit () {
			ServiceLocator.Get<MenuStack>().Pop(this);
			base.OnExit();
		}

        public override void OnEnter()
        {
			base.OnEnter();
			SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateConfirm", null));
			ServiceLocator.Get<MenuStack>().Push(this);
            ButtonOk.OnClick = new System.Action<Button>(this.DoOk);
            ButtonCancel.OnClick = new System.Action<Button>(this.DoOk);
			BlocksInput = true;
		}

        private void DoOk(Button btn)
        {
            // Both buttons arrive here, so pressing OK stores true and pressing Cancel stores
            // false. The answer is set before NextState runs, so it is already in place when the
            // next state looks at it.
            this.SetConfirmed(btn == ButtonOk);
            NextState();
        }
	}
}
