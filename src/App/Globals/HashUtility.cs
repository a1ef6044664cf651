namespace App.Globals
{
	/// <summary>
	/// Signs the values a command sends, so that the server can tell them unchanged.
	/// </summary>
	public static class HashUtility
	{
		/// <summary>
		/// The digest (DigestHelper.HashTextAlt) of the credit followed by the text.
		/// </summary>
		public static string Compute(int credit, string text)
		{
			return DigestHelper.HashTextAlt(credit + text);
		}
	}
}
