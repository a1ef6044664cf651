/*
 * Shows a blocking license-feedback screen and moves to the next state once a license grant event
 * arrives. The first screen offers cancel or cancel-and-retry, depending on hasRetry. Ok and
 * Cancel quit the application. Retry shows in-progress text and the cancel-only canvas, then asks
 * the license manager to check again; HandleEvent catches the resulting grant.
 */
using App.Globals;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;

namespace App.Flow
{
	public class LicenseFeedbackState : ServiceLocator
	{
		/// <summary>
		/// Must be set before OnEnter, which reads it to choose between the cancel-only and
		/// cancel-and-retry canvases.
		/// </summary>
		public bool hasRetry;

		public Canvas CanvasCancel;

		public Canvas CanvasCancelRetry;

		public Canvas CanvasOk;

		public Text Text;
		
		public override void OnEnter()
		{
			base.OnEnter();
			this.BlocksInput = true;
			List<string> controls = null;
			this.SetScreenState(GuiReader.LoadGui(this, "StateNetworkTransfer", controls));
			this.Text.SetText(Localization.Get("StateLicenseFeedback.Text"));
			this.ShowCanvas((!this.hasRetry) ? this.CanvasCancel : this.CanvasCancelRetry);
		}

		public override void HandleEvent(object m, ref bool n)
		{
			base.HandleEvent(m, ref n);
            if (m is LicensePluginManager.LicenseGrant)
            {
				this.NextState();
			}
		}

		private void QuitApplication()
		{
			Global.Quit();
		}

		private void Retry()
		{
			this.Text.SetText(Localization.Get("StateLicenseFeedback.Inprogress.Text"));
			this.ShowCanvas(this.CanvasCancel);
			LicensePluginManager licenseManager = ServiceLocator.Get<LicensePluginManager>();
			// The outcome comes back later as an event, so nothing here waits; a grant is picked
			// up by HandleEvent.
			licenseManager.CheckLicense(false);
		}

		private void ShowCanvas(Canvas m)
		{
			// All three canvases are hidden first, so only the one passed in is visible
			// afterwards.
			this.CanvasOk.isVisible = (this.CanvasCancel.isVisible = (this.CanvasCancelRetry.isVisible = false));
			m.isVisible = true;
			// Buttons are looked up by id and any the canvas lacks are skipped, so one method
			// wires all three layouts.
			Button controlById = m.GetControlById<Button>("ButtonOk");
			if (controlById != null)
			{
				controlById.OnClick = new Action<Button>(this.OnOkClicked);
			}
			controlById = m.GetControlById<Button>("ButtonCancel");
			if (controlById != null)
			{
				controlById.OnClick = new Action<Button>(this.OnCancelClicked);
			}
			controlById = m.GetControlById<Button>("ButtonRetry");
			if (controlById != null)
			{
				controlById.OnClick = new Action<Button>(this.OnRetryClicked);
			}
		}

		private void OnOkClicked(Button m)
		{
			this.QuitApplication();
		}

		private void OnCancelClicked(Button m)
		{
			this.QuitApplication();
		}

		private void OnRetryClicked(Button m)
		{
			this.Retry();
		}
	}
}
