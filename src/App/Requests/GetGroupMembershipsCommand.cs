/*
 * Sends a "getgroupmemberships" request and turns the reply into a list of group memberships.
 * ProcessResponse reads the first response value as a list. Each item goes through
 * GroupMembership.ParseMembership, and each success is added to Memberships.
 */
using Client.Network;
using System;
using System.Collections.Generic;
using App.Globals;
using Configuration;
using LightmapTransfer;
namespace App.Requests
{
	public class GetGroupMembershipsCommand : ClientCommand
	{
		/// <summary>
		/// Unknown is -1, so Member through Other run from 0 to 9. These are the numbers carried in
		/// a membership record.
		/// </summary>
		public enum GroupRank
		{
			Unknown = -1,
			Member,
			Moderator,
			Admin,
			Owner,
			Guest,
			Invited,
			Pending,
			Banned,
			Left,
			Other
		}
		
		public class GroupMembership
		{
			public int Score;
			
			public string Title;
			
			public int GroupId;
			
			public string GroupName;
			
			public GetGroupMembershipsCommand.GroupRank Role;
			
			public GroupMembership()
			{
			}
			
			public bool ParseMembership(string recordLine)
			{
				// A leading '(' causes both the first and the last character to be dropped, so
				// "(5,t,10,g,1)" becomes "5,t,10,g,1".
				if (recordLine[0] == '(' && recordLine.Length >= 2)
				{
					recordLine = recordLine.Substring(1, recordLine.Length - 2);
				}
				string[] array = recordLine.Split(new char[]
				{
					','
				});
				// The fields are read in the order id, title, score, group name, role. Extra
				// fields are ignored. A role number outside the enum is cast unchecked.
				if (array.Length >= 5)
				{
					this.GroupId = Convert.ToInt32(array[0]);
					this.Title = array[1];
					this.Score = Convert.ToInt32(array[2]);
					this.GroupName = array[3];
					this.Role = (GetGroupMembershipsCommand.GroupRank)Convert.ToInt32(array[4]);
					return true;
				}
				return false;
			}
		}
		
		public List<GetGroupMembershipsCommand.GroupMembership> Memberships = new List<GetGroupMembershipsCommand.GroupMembership>();
		
		public GetGroupMembershipsCommand(ServiceLocator block) : base(block, "getgroupmemberships")
		{
		}
		
		public override bool ProcessResponse()
		{
			if (HasError()) return false;
			
			int responseCount = this.GetResponseCount();
			// An empty reply counts as success with no memberships. A malformed record stops
			// parsing and returns false, leaving the earlier records in the list.
			if (responseCount > 0)
			{
				string listText;
				this.GetResponseValue(0, out listText);
				
				ListReader reader = new ListReader(ref listText);
				while (reader.MoveNext())
				{
					string groupMembershipInfo = reader.ReadString();
					GetGroupMembershipsCommand.GroupMembership membership = new GetGroupMembershipsCommand.GroupMembership();
					if (!membership.ParseMembership(groupMembershipInfo))
					{
						return false;
					}
					this.Memberships.Add(membership);
				}
			}
			
			return true;
		}
	}
}
