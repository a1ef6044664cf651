namespace App.Flow
{
	/// <summary>
	/// A message for the player that is not an error (a purchase done, a date, a result): the error dialog's text and
	/// OK button in its own layout.
	/// </summary>
	public class ActiveResultDialog : ErrorState
	{
		protected override string GetStateName()
		{
			return "StateInfo";
		}
	}
}
