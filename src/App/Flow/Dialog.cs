namespace App.Flow {
	using System;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using App.Globals;
	using Geometry;
	using LightmapTransfer;

	/// <summary>
	/// A message with up to three buttons (cancel, ok, action); the state that opens it sets the text, which buttons show
	/// and what each one does.
	/// </summary>
	public class Dialog : ServiceLocator {
		public Button ButtonAction;
		public Button ButtonCancel;
		public Button ButtonOk;
		public Text Text;

		public Action OnClickAction;
		public Action OnClickCancel;
		public Action OnClickOk;

		private string text = string.Empty;
		private bool cancelVisible = true;
		private bool okVisible = true;
		private bool actionVisible;
		private bool okRunsAction;

		public override void OnEnter() {
			base.OnEnter();
			SetScreenState(GuiReader.LoadGui(this, "StateDialog", null));
			BlocksInput = true;
			ServiceLocator.Get<MenuStack>().Push(this);
			ButtonOk.OnClick = new Action<Button>(this.DoOk);
			ButtonCancel.OnClick = new Action<Button>(this.DoCancel);
			ButtonAction.OnClick = new Action<Button>(this.DoAction);
			Refresh();
		}

		public override void OnExit() {
			ServiceLocator.Get<MenuStack>().Pop(this);
			text = string.Empty;
			base.OnExit();
		}

		/// <summary>
		/// The dialog draws in front of the screens it blocks, unless a popup opened after it blocks the dialog itself.
		/// </summary>
		public override void OnGUI() {
			UnityEngine.GUI.depth = IsTransitioning() ? 0 : -1;
			base.OnGUI();
		}

		public void SetText(string message) {
			text = message ?? string.Empty;
			Refresh();
		}

		/// <summary>
		/// Shows the buttons whose flag is set; each runs its own handler.
		/// </summary>
		public void SetButtonVisibility(bool cancel, bool ok, bool action) {
			SetVisibility(cancel, ok, action, false);
		}

		/// <summary>
		/// As SetButtonVisibility, but where the action button is hidden, the ok button runs the action handler (where
		/// one is set).
		/// </summary>
		public void SetActionButtonVisibility(bool cancel, bool ok, bool action) {
			SetVisibility(cancel, ok, action, true);
		}

		private void SetVisibility(bool cancel, bool ok, bool action, bool okAction) {
			cancelVisible = cancel;
			okVisible = ok;
			actionVisible = action;
			okRunsAction = okAction;
			Refresh();
		}

		private void Refresh() {
			if (GetScreenState() == null) {
				return;
			}
			Text.SetText(text);
			ButtonCancel.isVisible = cancelVisible;
			ButtonOk.isVisible = okVisible;
			ButtonAction.isVisible = actionVisible;
		}

		private void DoOk(Button button) {
			Run(okRunsAction && !actionVisible && OnClickAction != null ? OnClickAction : OnClickOk);
		}

		private void DoCancel(Button button) {
			Run(OnClickCancel);
		}

		private void DoAction(Button button) {
			Run(OnClickAction);
		}

		private static void Run(Action handler) {
			if (handler != null) {
				handler();
			}
		}
	}
}
