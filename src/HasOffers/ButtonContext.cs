using System;

namespace HasOffers
{
	/// <summary>
	/// What the UI autotest's checks type into the forms: the account that the test registers with, one new account
	/// a run.
	/// </summary>
	public class ButtonContext
	{
		private readonly string nickname;

		private readonly string password;

		public ButtonContext()
			: this(new Random())
		{
		}

		public ButtonContext(Random random)
		{
			nickname = "test" + random.Next(100000, 999999);
			password = "pw" + random.Next(100000, 999999);
		}

		public string GetNickname()
		{
			return nickname;
		}

		public string GetPassword()
		{
			return password;
		}

		public string GetEmail()
		{
			return nickname + "@example.com";
		}
	}
}
