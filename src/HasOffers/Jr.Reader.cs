namespace HasOffers
{
	/// <summary>
	/// The characters that Json.JsonParser reads: A() looks at the next one, a() takes it; both give -1 at the end.
	/// </summary>
	public class Jr
	{
		private readonly string text;
		private int position;

		public Jr (string text)
		{
			this.text = text ?? string.Empty;
		}

		public int A ()
		{
			return position < text.Length ? text [position] : -1;
		}

		public int a ()
		{
			return position < text.Length ? text [position++] : -1;
		}
	}
}
