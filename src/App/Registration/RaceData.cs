/*
 * Packs the race fields below into a protobuf message and converts it to and from Base64 text
 * through the default type model. Serialize sets Version to 1 before writing.
 * DeserializeFromString returns null for text that fails to decode, is not the requested type, or
 * has a Version below 1. TryParse wraps that check for the base type.
 */
using App.Globals;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.IO;

#pragma warning disable 108, 114

namespace App.Registration
{
	[ProtoContract()]
	public class RaceData
	{
		public RaceData()
		{
		}

		/// <summary>
		/// Stores the enum as its int value in DataType2; for example, DATATYPE_CASH is stored as
		/// 5.
		/// </summary>
		public RaceData(RaceData.DataType d, int cr, RaceEntryInfo gt, TimeOffsetData pg)
		{
			this.DataType2 = (int)d;
			this.Credit = cr;
			this.Entry = gt;
			this.Timing = pg;
		}

		[ProtoMember(8)]
		public int Version
		{
			get
			{
				return this.version;
			}
			protected set
			{
				this.version = value;
			}
		}

		public override string ToString()
		{
			string text = "RaceData:";
			text = text + " OperatingSystem=" + this.OperatingSystem;
			text = text + " Credit=" + this.Credit;
			text = text + " PhysicsVersion=" + this.PhysicsVersion;
			text = text + " DataType=" + this.DataType2;
			return text + " OverallTime=" + this.OverallTime;
		}

		/// <summary>
		/// T must be RaceData or a subclass, otherwise null is returned without decoding. Data that
		/// lacks the Version field keeps its default of 0 and is rejected below.
		/// </summary>
		protected static T DeserializeFromString<T>(string m) where T : class
		{
			if (!typeof(RaceData).IsAssignableFrom(typeof(T)) || string.IsNullOrEmpty(m))
			{
				return null;
			}
			RaceData raceData;
			byte[] buffer;
			MemoryStream data;
			try
			{
				buffer = Convert.FromBase64String(m);
				data = new MemoryStream(buffer);
				raceData = (RaceData)RuntimeTypeModel.Default.Deserialize(data, null, typeof(T));
			}
			catch (Exception ex)
			{
				Global.LogWarning(ex.Message, null);
				return null;
			}
			T result = raceData as T;
			if (result == null)
			{
				Global.LogWarning("CreateFromString failed.", null);
				return null;
			}
			if (raceData.Version < 1)
			{
				Global.LogWarning("CreateFromString wrong version: " + raceData.Version, null);
				return null;
			}
			return result;
		}

		public static bool TryParse(string m, out RaceData n)
		{
			n = RaceData.DeserializeFromString<RaceData>(m);
			return n != null;
		}

		/// <summary>
		/// Returns an empty string on failure, which TryParse also turns into false.
		/// </summary>
		public virtual string Serialize()
		{
			this.Version = 1;
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					RuntimeTypeModel.Default.Serialize(memoryStream, this);
					return Convert.ToBase64String(memoryStream.ToArray());
				}
			}
			catch (Exception ex)
			{
				Global.LogErrorException("RaceData.CreateSerializedString failed:", ex, null);
				Global.LogErrorMessage("InnerException:\n" + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), null);
			}
			return string.Empty;
		}

		/// <summary>
		/// Tags identify fields in the stored data regardless of declaration order. No member uses
		/// tag 2, and Version uses tag 8.
		/// </summary>
		[ProtoMember(1)]
		public int Credit;
		[ProtoMember(3)]
		public int OperatingSystem;
		[ProtoMember(9)]
		public int OverallTime;
		[ProtoMember(4)]
		public int PhysicsVersion;
		[ProtoMember(5)]
		public TimeOffsetData Timing;
		[ProtoMember(7)]
		public int DataType2;
		[ProtoMember(6)]
		public RaceEntryInfo Entry;
		public const int CurrentVersion = 1;
		private int version;

		public enum DataType
		{
			DATATYPE_NONE = -1,
			DATATYPE_TRAINING,
			DATATYPE_QUALIFYING,
			DATATYPE_TOURNAMENT,
			DATATYPE_TOURNAMENT_CLOSED,
			DATATYPE_BROADCAST,
			DATATYPE_CASH,
			DATATYPE_DUEL,
			DATATYPE_QUANTITY
		}
	}
}
