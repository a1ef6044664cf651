namespace App.Flow
{
	using System;
	using Magic.Gui.Unity.Controls;
	using Magic.Gui.Unity.Reader;
	using App.Globals;
	using Geometry;
	using LightmapTransfer;

	/// <summary>
	/// The wallet popup of in-app purchases: a title, a message, a progress indicator and the buttons that the purchase's state calls for.
	/// Closes when a button is pressed; the parent reads PressedButton.
	/// </summary>
	public class MobileWalletPopup : ServiceLocator
	{
		public enum WalletMode
		{
			Status,
			InProgress,
			Success,
			Failed
		}

		public enum WalletTitleStyle
		{
			Purchase,
			Status
		}

		public enum WalletButtonStyle
		{
			Progress,
			Success,
			Error
		}

		[Flags]
		public enum WalletButtons
		{
			None = 0,
			Ok = 1,
			CancelRight = 2,
			Progress = 4,
			Retry = 8
		}

		public Button ButtonCancelRight;
		public Button ButtonOk;
		public Button ButtonRetry;
		public Image ImageProgress;
		public Label LabelTitle;
		public Text Text;

		/// <summary>
		/// Id of the button that closed the popup, or null.
		/// </summary>
		public string PressedButton;

		private WalletTitleStyle titleStyle = WalletTitleStyle.Purchase;
		private WalletButtonStyle buttonStyle = WalletButtonStyle.Progress;
		private WalletButtons buttons = WalletButtons.Progress;
		private string message = string.Empty;

		public void SetMode(WalletMode mode)
		{
			switch (mode)
			{
			case WalletMode.InProgress:
				SetTitleStyle(WalletTitleStyle.Purchase);
				SetButtonStyle(WalletButtonStyle.Progress);
				SetButtons(WalletButtons.Progress);
				break;
			case WalletMode.Success:
				SetTitleStyle(WalletTitleStyle.Purchase);
				SetButtonStyle(WalletButtonStyle.Success);
				SetButtons(WalletButtons.Ok);
				break;
			case WalletMode.Failed:
				SetTitleStyle(WalletTitleStyle.Purchase);
				SetButtonStyle(WalletButtonStyle.Error);
				SetButtons(WalletButtons.Ok);
				break;
			case WalletMode.Status:
				SetTitleStyle(WalletTitleStyle.Status);
				break;
			}
		}

		public void SetTitleStyle(WalletTitleStyle style)
		{
			titleStyle = style;
			UpdateControls();
		}

		public void SetButtonStyle(WalletButtonStyle style)
		{
			buttonStyle = style;
			UpdateControls();
		}

		public void SetButtons(WalletButtons value)
		{
			buttons = value;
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
			PressedButton = null;
			BlocksInput = true;
			SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameMobileWallet", null));
			ServiceLocator.Get<MenuStack>().Push(this);
			ButtonOk.OnClick = new Action<Button>(this.OnButtonClick);
			ButtonRetry.OnClick = new Action<Button>(this.OnButtonClick);
			ButtonCancelRight.OnClick = new Action<Button>(this.OnButtonClick);
			UpdateControls();
		}

		private void UpdateControls()
		{
			if (Text == null)
			{
				return;
			}
			Text.SetText(message);
			LabelTitle.SetText(Localization.Get("StateGameMobileWallet.LabelTitle." + titleStyle));
			ButtonOk.isVisible = (buttons & WalletButtons.Ok) != 0;
			ButtonRetry.isVisible = (buttons & WalletButtons.Retry) != 0;
			ButtonCancelRight.isVisible = (buttons & WalletButtons.CancelRight) != 0;
			ImageProgress.isVisible = (buttons & WalletButtons.Progress) != 0 && buttonStyle == WalletButtonStyle.Progress;
		}

		private void OnButtonClick(Button button)
		{
			PressedButton = button.GetId();
			NextState();
		}
	}
}
