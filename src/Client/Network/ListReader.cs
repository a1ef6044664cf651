namespace Client.Network
{
	/// <summary>
	/// Reads the items of a list in the server's notation, "(a,b,(c,d))": items are separated by commas,
	/// an item in parentheses is read whole. A text without the outer parentheses is read as the list's content.
	/// </summary>
	public class ListReader
	{
		private string text;

		private int position;

		private int end;

		public ListReader(ref string text)
		{
			this.text = text ?? string.Empty;
			this.position = 0;
			this.end = this.text.Length;
			if (this.end >= 2 && this.text[0] == '(' && this.FindItemEnd(0) == this.end)
			{
				this.position = 1;
				this.end--;
			}
		}

		/// <summary>
		/// True while an item is left to read.
		/// </summary>
		public bool MoveNext()
		{
			return this.position < this.end;
		}

		/// <summary>
		/// Reads the next item and moves past it.
		/// </summary>
		public string ReadString()
		{
			if (this.position >= this.end)
			{
				return string.Empty;
			}

			int itemEnd = this.FindItemEnd(this.position);
			if (itemEnd > this.end)
			{
				itemEnd = this.end;
			}

			string item = this.text.Substring(this.position, itemEnd - this.position);
			this.position = itemEnd + 1;
			return item;
		}

		public int ReadInt()
		{
			int value;
			int.TryParse(this.ReadString().Trim(), out value);
			return value;
		}

		private int FindItemEnd(int start)
		{
			int depth = 0;
			for (int i = start; i < this.text.Length; i++)
			{
				char c = this.text[i];
				if (c == '(')
				{
					depth++;
				}
				else if (c == ')')
				{
					depth--;
					if (depth < 0)
					{
						return i;
					}
				}
				else if (c == ',' && depth == 0)
				{
					return i;
				}
			}

			return this.text.Length;
		}
	}
}
