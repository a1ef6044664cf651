/*
 * Runs one GetCountryCommand through the command-handler base and keeps the returned country code
 * in CountryCode for the parent state to read. A wrong response type or a command error marks the
 * state as failed.
 */
namespace App.Flow {
	using App.Globals;
	using App.Requests;
	using Client.Network;
	using Geometry;

	public class CountryCommandState : CommandHandlerBase {
		private bool failed;
        public string CountryCode;

		protected override void HandleResponse (ClientCommand t) {
            var cc = t as GetCountryCommand;
            if (cc == null)
            {
                Global.Fail("expected CommandGetCountry, received " + t);
				failed = true;
				OnFinish();
				return;
			}
            CountryCode = cc.Country;
			OnFinish();
		}

		public override void OnEnter () {
			base.OnEnter();
			// Once failed, entering again skips straight to the next state and sends no new
			// request.
			if(failed) {
				NextState();
				return;
			}
			this.RetryCount = 0;
            this.AddCommand(new GetCountryCommand());
			Run();
		}

		protected override void OnFinish () {
			// A cancelled command is not counted as a failure, so only real errors set the flag.
			if(HasError() && !IsCanceled()) {
				Global.LogErrorMessage(GetType().Name + " failed, command error", null);
				failed = true;
			}
			base.OnFinish();
		}
	}
}
