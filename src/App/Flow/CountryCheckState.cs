/*
 * Decides whether the player's country lets the flow continue. A dialog stays open throughout.
 * OnEnter first tries the country code cached in PersistentStorage under key "c". If none is
 * cached or the check fails, it pushes a CountryCommandState to ask the server, and that child's
 * result comes back through HandleMessage. A code that passes moves on to RedirectState or to the
 * next state. Connection failures and blocked countries change the dialog text instead, and after
 * that its OK and Cancel buttons quit the application.
 */
namespace App.Flow {
	using System;
	using UnityEngine;
	using App.Globals;
	using Configuration;
	using Geometry;
	using LightmapTransfer;

	public class CountryCheckState : ServiceLocator {
		private const string CountryKey = "c";
        public string CountryCode;
        public ServiceLocator RedirectState;
        private bool connectionError;
        private bool notAllowed;
		private Dialog dialog;
		
        public override void HandleMessage(GameMessage message)
        {
            base.HandleMessage(message);
            CountryCommandState state = message as CountryCommandState;
            if (state != null)
            {
                // A cancelled request is treated the same as no connection. It sets
                // connectionError, so the next OK or Cancel quits.
                if (state.IsCanceled())
                {
					ShowConnectionError();
				}
                else if (state.HasError())
                {
					string err = state.GetLastCommand().GetErrorMessage();
					ConnectionFailed(err);
                }
                else
                {
                    // Only a request that finished without cancel or error gets here. SetCountry
                    // caches the code and then runs the same check as a cached code.
                    this.SetCountry(state.CountryCode);
				}
			}
		}

		public override void OnEnter() {
			base.OnEnter();
            dialog = this.PushState<Dialog>();
			// OK and Cancel share Skip, whose effect depends on the error flags. The action button
			// leaves through NextState without proceeding.
			dialog.OnClickOk = dialog.OnClickCancel = new Action(Skip);
			dialog.OnClickAction = new Action(CloseState);
			dialog.SetText(Localization.Get("StateCheckCountry.Text"));
			dialog.SetButtonVisibility(true, true, false);

            var storage = new PersistentStorage();
			CountryCode = storage.Read(CountryKey);
			// An empty cache, or a cached code that fails the check, both lead to asking the
			// server again, so a blocked code is fetched again on every entry.
			if (!string.IsNullOrEmpty(CountryCode) && CheckGeoAllowed())
			{
				Proceed();
			}
			else
			{
				this.PushState<CountryCommandState>();
			}
		}

		public override void OnGUI() {
			// The "Skip" overlay is drawn only while the Mobile or Editor runtime flag is on. It
			// spans the middle half of the screen width across the top tenth of the height.
			if (!(Global.IsRuntimeFlagEnabled(AdConfig.Mobile) || Global.IsRuntimeFlagEnabled(AdConfig.Editor))) {
				return;
			}
			if(GUI.Button(new Rect(ActionQueue.GetScreenWidth() * 0.25f, 0f, ActionQueue.GetScreenWidth() * 0.5f, (float)(Screen.height * 0.1f)), "Skip")) {
				Proceed();
			}
		}
		
		public void SetCountry (string userCountry) {
			this.CountryCode = userCountry;
			var storage = new PersistentStorage();
			// The code is written to storage before the check, so a code that fails the check is
			// still cached.
			storage.Write(CountryKey, userCountry);
			if(CheckGeoAllowed()) {
				Proceed();
			} else {
				notAllowed = true;
				dialog.SetText(Localization.Get("StateCheckCountry.NotAllowed"));
                dialog.SetButtonVisibility(false, Global.BuildTarget != MagicBuildTarget.iPhone, true);
			}
		}

		private void Skip () {
			// Skip quits once a connection error or a blocked country has been shown. Pressed
			// while the check is still running, it only switches the dialog to the
			// connection-error text.
			if (this.connectionError || this.notAllowed) { Global.Quit(); return; } ShowConnectionError();
        }

        private void CloseState()
        {
            this.NextState();
        }

        private bool CheckGeoAllowed () {
			XmlGameSettings settings = (XmlGameSettings)ServiceLocator.Get<TrackCatalog>().Settings;
			if(string.IsNullOrEmpty(settings.RestrictedCountries)) { return true; }
			var countries = settings.RestrictedCountries.Split(',');
            // An empty or missing setting lets every code through. Otherwise the code must equal
            // one comma-separated entry, ignoring case, with no trimming. For example, "de, at"
            // holds " at" with a leading space, which "at" does not match.
            foreach(var country in countries) { if(country.Equals(CountryCode, StringComparison.OrdinalIgnoreCase)) { return true; } }
			return false;
		}

		private void ConnectionFailed (string error) {
            if (string.IsNullOrEmpty(error))
            {
                error = Localization.Get("StateNetworkTransfer.Text.ConnectionFailed");
			}
            dialog.SetText(error);
            dialog.SetButtonVisibility(false, true, true);
		}

        private void ShowConnectionError()
        {
            this.connectionError = true;
            dialog.SetText(Localization.Get("StateCheckCountry.Text.ConnectionError"));
            dialog.SetActionButtonVisibility(false, Global.BuildTarget != MagicBuildTarget.iPhone, true);
		}

		private void Proceed () {
			// Replies that arrive after this state has already been left are ignored, so the flow
			// is not moved twice.
			if(!IsActive()) { return; }
			if(RedirectState != null) {
				this.ChangeState(RedirectState);
			} else {
                this.NextState();
			}
		}
	}
}
