using System;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Geometry
{
	///<summary>
	/// The dialog that shows the progress of an inventory transfer (the StateNetworkTransfer layout): a text, and the
	/// cancel, retry and ok buttons, which call OnCancel, OnRetry and OnClose.
	///</summary>
	public class InventoryView : ServiceLocator
	{
		public Canvas CanvasCancel;
		public Canvas CanvasCancelRetry;
		public Canvas CanvasOk;
		public Text Text;
		public Image ImageWarning;

		public Action OnClose;
		public Action OnCancel;
		public Action OnRetry;

		public override void OnEnter()
		{
			base.OnEnter();
			Get<MenuStack>().Push(this);
			SetScreenState(GuiReader.LoadGui(this, "StateNetworkTransfer", null));
		}

		public override void OnExit()
		{
			Get<MenuStack>().Pop(this);
			base.OnExit();
		}

		public void SetText(string text)
		{
			if (Text != null)
			{
				Text.SetText(text);
			}
		}

		/// <summary>
		/// Shows the transfer in progress (busy) or waiting for the player: with cancel, and with retry.
		/// </summary>
		public void SetState(bool busy, bool canCancel, bool canRetry)
		{
			ShowCanvas(canRetry ? CanvasCancelRetry : (busy || canCancel) ? CanvasCancel : CanvasOk, false);
		}

		/// <summary>
		/// Like SetState, with the warning shown.
		/// </summary>
		public void SetErrorState(bool busy, bool canCancel, bool canRetry)
		{
			ShowCanvas(canRetry ? CanvasCancelRetry : (busy || canCancel) ? CanvasCancel : CanvasOk, true);
		}

		/// <summary>
		/// The transfer is over: only the ok button is left, unless cancel or retry are still offered.
		/// </summary>
		public void SetDoneState(bool busy, bool canCancel, bool canRetry)
		{
			ShowCanvas(canRetry ? CanvasCancelRetry : canCancel ? CanvasCancel : CanvasOk, false);
		}

		private void ShowCanvas(Canvas canvas, bool warning)
		{
			if (canvas == null)
			{
				return;
			}

			foreach (Canvas other in new Canvas[] { CanvasOk, CanvasCancel, CanvasCancelRetry })
			{
				if (other != null)
				{
					other.isVisible = false;
				}
			}
			canvas.isVisible = true;

			if (ImageWarning != null)
			{
				ImageWarning.isVisible = warning;
			}

			Button button = canvas.GetControlById<Button>("ButtonOk");
			if (button != null)
			{
				button.OnClick = b => Invoke(OnClose);
			}
			button = canvas.GetControlById<Button>("ButtonCancel");
			if (button != null)
			{
				button.OnClick = b => Invoke(OnCancel);
			}
			button = canvas.GetControlById<Button>("ButtonRetry");
			if (button != null)
			{
				button.OnClick = b => Invoke(OnRetry);
			}
		}

		private static void Invoke(Action action)
		{
			if (action != null)
			{
				action();
			}
		}
	}
}
