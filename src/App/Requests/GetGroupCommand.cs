/*
 * Sends getgroup, optionally with a group kind, and reads an overall count and a list of groups
 * from the response. The first value, when non-empty, supplies TotalCount. The second is a list
 * whose items GroupEntry.ParseGroup splits into id, name, description and role. One unparsable
 * group makes the call return false, keeping any groups already added.
 */
using Client.Network;
using System;
using System.Collections.Generic;
using App.Globals;
using Configuration;
using LightmapTransfer;
namespace App.Requests
{
	public class GetGroupCommand : ClientCommand
	{
		public enum GroupKind
		{
			Open,
			Closed,
			Private
		}
		
		public class GroupEntry
		{
			public string Description;
			
			public string Name;
			
			public int Id;
			
			public GetGroupMembershipsCommand.GroupRank Role = GetGroupMembershipsCommand.GroupRank.Unknown;
			
			public GroupEntry()
			{
			}
			
			public bool ParseGroup(string recordLine)
			{
				// A leading '(' removes both the first and the last character, so
				// "(5,Name,desc,1)" becomes "5,Name,desc,1".
				if (recordLine[0] == '(' && recordLine.Length >= 2)
				{
					recordLine = recordLine.Substring(1, recordLine.Length - 2);
				}
				string[] array = recordLine.Split(new char[]
				{
					','
				});
				// Fields beyond the fourth are ignored, and fewer than four returns false without
				// changing the entry. Malformed number or Base64 fields throw from Convert rather
				// than returning false.
				if (array.Length >= 4)
				{
					this.Id = Convert.ToInt32(array[0]);
					this.Name = array[1];
					// The description arrives as Base64 of UTF-8 bytes; the Base64 alphabet has no
					// comma, so the description cannot break the split above.
					byte[] bytes = Convert.FromBase64String(array[2]);
					this.Description = System.Text.Encoding.UTF8.GetString(bytes);
					this.Role = (GetGroupMembershipsCommand.GroupRank)Convert.ToInt32(array[3]);
					return true;
				}
				return false;
			}
		}
		
		private GroupKind type;
		
		/// <summary>
		/// Stays -1 unless the first response value is non-empty.
		/// </summary>
		public int TotalCount = -1;
		
		public List<GetGroupCommand.GroupEntry> Groups = new List<GetGroupCommand.GroupEntry>();
		
		/// <summary>
		/// Records GroupKind.Open locally but adds no type argument to the request.
		/// </summary>
		public GetGroupCommand(ServiceLocator block) : base(block, "getgroup")
		{
			this.type = GroupKind.Open;
		}
		
		public GetGroupCommand(ServiceLocator block, GroupKind t) : base(block, "getgroup")
		{
			this.type = t;
			this.AddParameter("type", (int)t);
		}
		
		/// <summary>
		/// Hides the base GetErrorCode with new: calls through a GetGroupCommand reference get the
		/// requested group kind, while calls through a ClientCommand reference reach the base
		/// method.
		/// </summary>
		public new GroupKind GetErrorCode()
		{
			return this.type;
		}
		
		public override bool ProcessResponse()
		{
			if (HasError()) return false;
			
			int num = this.GetResponseCount();
			if (num > 0)
			{
				string text;
				this.GetResponseValue(0, out text);
				if (!string.IsNullOrEmpty(text))
				{
					ListReader strEnum = new ListReader(ref text);
					this.TotalCount = strEnum.ReadInt();
				}
			}
			if (num > 1)
			{
				string response;
				this.GetResponseValue(1, out response);
				
				ListReader strEnum2 = new ListReader(ref response);
				while (strEnum2.MoveNext())
				{
					string groupContent = strEnum2.ReadString();
					GetGroupCommand.GroupEntry group = new GetGroupCommand.GroupEntry();
					if (!group.ParseGroup(groupContent))
					{
						return false;
					}
					this.Groups.Add(group);
				}
			}
			
			return true;
		}
	}
}
