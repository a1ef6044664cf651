/*
 * Sends a name pattern to "findplayers" and reads the first response value as a list of
 * "(id,name)" items, turning each into a PlayerEntry in Players. Parsing stops with false at the
 * first malformed item, and entries added before it stay in Players.
 */
using System;
using System.Collections.Generic;
using Client.Network;
using Configuration;
using LightmapTransfer;

namespace App.Requests
{
	public class FindPlayersRequest : ClientCommand
	{
		public class PlayerEntry
		{
			public string PlayerName;

			public int PlayerId;

			public bool Parse(string data)
			{
				// Drops the first and last characters to strip the parentheses; e.g. "(7,Ann)"
				// becomes "7,Ann", which gives id 7 and name "Ann".
				if (data.Length >= 2 && data[0] == '(')
				{
					data = data.Substring(1, data.Length - 2);
				}
				string[] array = data.Split(new char[]
				{
					','
				});
				// Fields after the second are ignored. Convert.ToInt32 throws on a non-numeric id
				// instead of returning false.
				if (array.Length >= 2)
				{
					this.PlayerId = Convert.ToInt32(array[0]);
					this.PlayerName = array[1];
					return true;
				}
				return false;
			}
		}

		private string m_pattern;

        public List<PlayerEntry> Players = new List<PlayerEntry>();

		public string GetPattern()
		{
			return this.m_pattern;
		}

		public FindPlayersRequest(ServiceLocator requester, string pattern) : base(requester, "findplayers")
		{
			this.m_pattern = pattern;
			this.AddParameter("pattern", pattern);
		}

		public override bool ProcessResponse()
		{
			if (!this.HasError())
			{
				int num = this.GetResponseCount();
				// A response with no values still counts as success and leaves Players empty.
				if (num > 0)
				{
					string netString;
					this.GetResponseValue(0, out netString);
					ListReader listParser = new ListReader(ref netString);
					while (listParser.MoveNext())
					{
						string text = listParser.ReadString();
						FindPlayersRequest.PlayerEntry result = new FindPlayersRequest.PlayerEntry();
						bool flag = result.Parse(text);
						if (!flag)
						{
							return false;
						}
                        Players.Add(result);
					}
				}
				return true;
			}
			return false;
		}
	}
}
