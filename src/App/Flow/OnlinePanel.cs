namespace App.Flow
{
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using App.Globals;
	using Geometry;
	using LightmapTransfer;

	/// <summary>
	/// Modal prompt of an online step (e.g. the Facebook login): a text and the buttons of its mode.
	/// Closes when a button is pressed (without buttons, on a tap); the parent reads IsOk().
	/// </summary>
	public class OnlinePanel : ServiceLocator
	{
		public Button ButtonCancel;
		public Button ButtonOk;
		public Text Text;

		private OnlinePanelMode mode = OnlinePanelMode.OkCancel;
		private string message = string.Empty;
		private bool ok;

		public bool IsOk()
		{
			return ok;
		}

		public void SetMode(OnlinePanelMode value)
		{
			mode = value;
			UpdateControls();
		}

		public void SetText(string value)
		{
			message = value ?? string.Empty;
			UpdateControls();
		}

		public override void OnExit()
		{
			ServiceLocator.Get<MenuStack>().Pop(this);
			base.OnExit();
		}

		public override void OnEnter()
		{
			base.OnEnter();
			ok = false;
			BlocksInput = true;
			SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateConfirm", null));
			ServiceLocator.Get<MenuStack>().Push(this);
			ButtonOk.OnClick = new System.Action<Button>(this.OnButtonClick);
			ButtonCancel.OnClick = new System.Action<Button>(this.OnButtonClick);
			UpdateControls();
		}

		/// <summary>
		/// Without buttons the panel is a notice: a tap anywhere closes it.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();
			if (mode == OnlinePanelMode.None && UnityEngine.Input.GetMouseButtonDown(0))
			{
				ok = true;
				NextState();
			}
		}

		private void UpdateControls()
		{
			if (Text == null || ButtonOk == null || ButtonCancel == null)
			{
				return;
			}
			Text.SetText(message);
			ButtonOk.isVisible = (mode == OnlinePanelMode.OkOnly || mode == OnlinePanelMode.OkCancel);
			ButtonCancel.isVisible = (mode == OnlinePanelMode.CancelOnly || mode == OnlinePanelMode.OkCancel);
		}

		private void OnButtonClick(Button button)
		{
			ok = (button == ButtonOk);
			NextState();
		}
	}
}
