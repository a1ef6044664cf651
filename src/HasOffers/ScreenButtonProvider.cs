namespace HasOffers
{
	/// <summary>
	/// The script of the UI autotest: the checks that GameLauncher runs in order, and the errors that the log may show
	/// without failing the run.
	/// </summary>
	public abstract class ScreenButtonProvider
	{
		/// <summary>
		/// The checks of the run, in order; the context holds what they type into the forms.
		/// </summary>
		public abstract TimedCheck[] CreateButtons(ButtonContext context);

		/// <summary>
		/// True for a logged error that is known and does not fail the run.
		/// </summary>
		public virtual bool IsKnownError(string message)
		{
			return false;
		}
	}
}
