/*
 * Sends getachievements for a nickname and reads four response values: a title, then three strings
 * of parenthesised tuples. Value 1 holds two-field tuples for TriggeredAchievementRecord, value 2
 * holds five-field tuples for AchievementTrackEntry, and value 3 holds six-field tuples for
 * AchievementTournamentEntry. Tuple fields map to members by position. Both entry classes carry
 * protobuf-net attributes and their own IEquatable comparisons.
 */
using Client.Network;
using App.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text.RegularExpressions;
using ProtoBuf;

namespace App.Requests
{
	public class GetAchievementsCommand : ClientCommand
	{
		public string Title;
		public List<TriggeredAchievementRecord> ResultEntries;
		public List<AchievementTrackEntry> TrackEntries;
		public List<AchievementTournamentEntry> TournamentEntries;
		
		public GetAchievementsCommand(string nickname) : base(null, "getachievements")
		{
			this.AddParameter("nick", nickname);
		}
		
		public override bool ProcessResponse()
		{
			if (this.HasError()) return false;
			
			// Value 0 goes straight into Title, with no parsing.
			this.TryGetResponse(0.ToString(), out this.Title);
			
			string response;
			this.TryGetResponse(1.ToString(), out response);
			
			string response2;
			this.TryGetResponse(2.ToString(), out response2);
			
			string response3;
			this.TryGetResponse(3.ToString(), out response3);
			
			// All three lists are replaced on each call that passes the error check, so results
			// from an earlier response are discarded.
			this.ResultEntries = new List<TriggeredAchievementRecord>();
			this.TrackEntries = new List<AchievementTrackEntry>();
			this.TournamentEntries = new List<AchievementTournamentEntry>();
			
			// Tuples are picked out anywhere in the text, and groups with a different field count
			// are skipped; "(7,2)(8,2)" yields two records with ids 7 and 8, both with appId 2.
			var matches = Regex.Matches(response, @"\(([-?\d]*),([-?\d]*)\)").Cast<Match>();
			
			foreach (var groups in matches.Select((Match k) => k.Groups))
			{
				var advTrack = new TriggeredAchievementRecord();
				// Each field goes through Global.ParseIntOrDefault with -1 passed as the default
				// argument.
				advTrack.id = Global.ParseIntOrDefault(groups[1].Value, -1, 10);
				advTrack.appId = Global.ParseIntOrDefault(groups[2].Value, -1, 10);
				this.ResultEntries.Add(advTrack);
			}
			
			var matches2 = Regex.Matches(response2, @"\(([-?\d]*),([-?\d]*),([-?\d]*),([-?\d]*),([-?\d]*)\)").Cast<Match>();
			
			foreach (var groups in matches2.Select((Match k) => k.Groups))
			{
				var teTrack = new AchievementTrackEntry();
				teTrack.id = Global.ParseIntOrDefault(groups[1].Value, -1, 10);
				teTrack.appId = Global.ParseIntOrDefault(groups[2].Value, -1, 10);
				teTrack.Tournament = Global.ParseIntOrDefault(groups[3].Value, -1, 10);
				teTrack.Track = Global.ParseIntOrDefault(groups[4].Value, -1, 10);
				teTrack.WeatherId = Global.ParseIntOrDefault(groups[5].Value, -1, 10);
				this.TrackEntries.Add(teTrack);
			}
			
			// The field order here is id, appId, Level, WeatherId, Track, Tournament. This differs
			// from the ProtoMember numbering of the same class, so the two orders must not be
			// confused when either changes.
			var matches3 = Regex.Matches(response3, @"\(([-?\d]*),([-?\d]*),([-?\d]*),([-?\d]*),([-?\d]*),([-?\d]*)\)").Cast<Match>();
			
			foreach (var groups in matches3.Select((Match k) => k.Groups))
			{
				var chrTrack = new AchievementTournamentEntry();
				chrTrack.id = Global.ParseIntOrDefault(groups[1].Value, -1, 10);
				chrTrack.appId = Global.ParseIntOrDefault(groups[2].Value, -1, 10);
				chrTrack.Level = Global.ParseIntOrDefault(groups[3].Value, -1, 10);
				chrTrack.WeatherId = Global.ParseIntOrDefault(groups[4].Value, -1, 10);
				chrTrack.Track = Global.ParseIntOrDefault(groups[5].Value, -1, 10);
				chrTrack.Tournament = Global.ParseIntOrDefault(groups[6].Value, -1, 10);
				
				this.TournamentEntries.Add(chrTrack);
			}
			
			return true;
		}
	}
	
	/// <summary>
	/// Serialised by protobuf-net with field numbers 1 to 3 for the members declared here; id and
	/// appId come from AchievementRecord.
	/// </summary>
	[ProtoContract]
	public class AchievementTrackEntry : AchievementRecord, IEquatable<AchievementTrackEntry>
	{
		public const int CommandId = 11;
		/// <summary>
		/// Protobuf field numbers define the serialised layout, so renumbering a member makes
		/// earlier serialised data read into the wrong fields.
		/// </summary>
		[ProtoMember(1)]
		public int Tournament;
		
		[ProtoMember(2)]
		public int Track;
		
		[ProtoMember(3)]
		public int WeatherId;
		
		public AchievementTrackEntry()
		{
		}
		
		public AchievementTrackEntry(int id, int appId, int tournament, int track, int weatherId)
		{
			this.id = id;
			this.appId = appId;
			this.Tournament = tournament;
			this.Track = track;
			this.WeatherId = weatherId;
		}
		
		public override string ToString()
		{
			return this.id + " Track: " + this.Track + " Tournament: " + this.Tournament + " WeatherId: " + this.WeatherId;
		}
		
		/// <summary>
		/// Compares id, Tournament, Track and WeatherId but not appId, so two entries that differ
		/// only in appId count as equal.
		/// </summary>
		public bool Equals(AchievementTrackEntry other)
		{
			return this.id == other.id && this.Tournament == other.Tournament && this.Track == other.Track && this.WeatherId == other.WeatherId;
		}
	}
	
	[ProtoContract]
	public class AchievementTournamentEntry : AchievementRecord, IEquatable<AchievementTournamentEntry>
	{
		public const int CommandId = 12;
		
		[ProtoMember(1)]
		public int Level;
		
		[ProtoMember(2)]
		public int Track;
		
		[ProtoMember(3)]
		public int Tournament;
		
		[ProtoMember(4)]
		public int WeatherId;
		
		public AchievementTournamentEntry()
		{
		}
		
		/// <summary>
		/// The parameter order matches the tuple order parsed in GetAchievementsCommand, not the
		/// ProtoMember numbering.
		/// </summary>
		public AchievementTournamentEntry(int id, int appId, int level, int weatherId, int track, int tournament)
		{
			this.id = id;
			this.appId = appId;
			this.Level = level;
			this.WeatherId = weatherId;
			this.Track = track;
			this.Tournament = tournament;
		}
		
		public override string ToString()
		{
			return this.id + " " + this.appId + " Level: " + this.Level + " WeatherId: " + this.WeatherId;
		}
		
		public bool Equals(AchievementTournamentEntry other)
		{
			// Equality looks only at id and WeatherId; two entries with different Level, Track,
			// Tournament or appId still compare equal.
			return this.id == other.id && this.WeatherId == other.WeatherId;
		}
	}
}
