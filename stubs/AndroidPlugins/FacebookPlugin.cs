// Stand-in of the Java FacebookPlugin: no Facebook; it signs in the user of its settings (a made-up user of its own by
// default) and returns the friends listed there; like the SDK, it keeps the signed-in session in the persistent folder.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AndroidPlugins
{
	public class FacebookPlugin : JavaPlugin
	{
		/// <summary>Settings: the Facebook user that a login signs in (no user: the login dialog is cancelled).</summary>
		public string UserId = "100004711000042";
		public string UserName = "Sally Skier";
		public string Email = "sally.skier@example.com";

		/// <summary>Settings: the user's friends (id, name) and the ids of those who use the app.</summary>
		public readonly List<KeyValuePair<string, string>> Friends = new List<KeyValuePair<string, string>>
		{
			new KeyValuePair<string, string>("100004711000043", "Franz Klammer"),
			new KeyValuePair<string, string>("100004711000044", "Vreni Schneider"),
		};
		public readonly List<string> AppFriends = new List<string> { "100004711000043" };

		/// <summary>What the game posted, invited and recommended (the JSON it sent).</summary>
		public readonly List<string> Posts = new List<string>();
		public readonly List<string> Invites = new List<string>();

		public FacebookPlugin() : base("FbPluginManager")
		{
			LoggedIn = File.Exists(SessionFile);
		}

		public bool LoggedIn { get; private set; }

		/// <summary>The Facebook app id the game initialized the SDK with.</summary>
		public string AppId { get; private set; }

		/// <summary>Where the signed-in session is kept between starts of the game.</summary>
		private static string SessionFile
		{
			get { return Path.Combine(Application.persistentDataPath, "facebook-session"); }
		}

		private void SetLoggedIn(bool loggedIn)
		{
			LoggedIn = loggedIn;
			if (loggedIn)
			{
				File.WriteAllText(SessionFile, UserId);
			}
			else
			{
				File.Delete(SessionFile);
			}
		}

		public void init(string appId)
		{
			Record("init", appId);
			AppId = appId;
		}

		public void login()
		{
			Record("login");
			if (string.IsNullOrEmpty(UserId))
			{
				Answer("general", "cancel");
				return;
			}
			SetLoggedIn(true);
			Answer("login");
		}

		public void logout()
		{
			Record("logout");
			SetLoggedIn(false);
			Answer("logout");
		}

		public void getUserInfo()
		{
			Record("getUserInfo");
			if (!LoggedIn)
			{
				Answer("general", "facebook-error");
				return;
			}
			Answer("getUserInfo", UserId, UserName ?? string.Empty, Email ?? string.Empty);
		}

		public void getFriends()
		{
			Record("getFriends");
			if (!LoggedIn)
			{
				Answer("general", "facebook-error");
				return;
			}
			List<string> fields = new List<string> { "getFriends" };
			foreach (KeyValuePair<string, string> friend in Friends)
			{
				fields.Add(friend.Key);
				fields.Add(friend.Value);
			}
			Answer(fields.ToArray());
		}

		public void getAppFriends()
		{
			Record("getAppFriends");
			if (!LoggedIn)
			{
				Answer("general", "facebook-error");
				return;
			}
			List<string> fields = new List<string> { "getAppFriends" };
			fields.AddRange(AppFriends);
			Answer(fields.ToArray());
		}

		public void post(string json)
		{
			Record("post", json);
			if (!LoggedIn)
			{
				Answer("general", "facebook-error");
				return;
			}
			Posts.Add(json);
			Answer("post");
		}

		public void inviteFriends(string json)
		{
			Record("inviteFriends", json);
			if (!LoggedIn)
			{
				Answer("general", "facebook-error");
				return;
			}
			Invites.Add(json);
			Answer("inviteFriends");
		}

		public void recommendApp(string json)
		{
			Record("recommendApp", json);
			if (!LoggedIn)
			{
				Answer("general", "facebook-error");
				return;
			}
			Answer("recommendApp");
		}
	}
}
