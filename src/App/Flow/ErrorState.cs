/*
 * Shows a blocking error screen whose GUI layout name comes from GetStateName. The screen is
 * registered on the MenuStack while active. Its OK button runs OnContinue, which advances the flow
 * by default; subclasses can override both the layout and the continue step.
 */
namespace App.Flow {
	using System;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using App.Globals;
	using Geometry;
	using LightmapTransfer;

	public class ErrorState : ServiceLocator {
        public Button ButtonOk;
        public Canvas CanvasMenuBar;
        public Text Text;

        public override void OnExit()
        {
			ServiceLocator.Get<MenuStack>().Pop(this);
			base.OnExit();
		}
		
		public override void OnEnter() {
			BlocksInput = true;
			SetScreenState((ScreenState)GuiReader.LoadGui(this, GetStateName(), null));
			ServiceLocator.Get<MenuStack>().Push(this);
            ButtonOk.OnClick = new System.Action<Button>(this.DoOk);
			base.OnEnter();
		}

        public override void HandleBackPressed(ref bool t)
        {
            // Every back press sets the flag to true, so leaving the screen goes through OK and
            // OnContinue.
            t = true;
        }

        protected virtual void OnContinue()
        {
            NextState();
        }

		protected virtual string GetStateName() {
			return "StateError";
		}

        private void DoOk(Button btn)
        {
            OnContinue();
        }
	}
}
