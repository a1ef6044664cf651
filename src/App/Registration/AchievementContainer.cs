/*
 * Holds the player's three achievement lists and stores them as one protobuf message,
 * Base64-encoded into the offline player profile's Achievements.Encoded field. Save and Load each
 * build a fresh type model through CreateTypeModel, so the subtype tags of AchievementRecord match
 * on both sides. Load returns an empty container when the stored text is null or empty or cannot
 * be decoded, so callers always get an object back. Save logs any failure and does not rethrow it.
 */
using App.Flow;
using App.Globals;
using App.Requests;
using AssetStreaming;
using Client.Network;
using Configuration;
using Geometry;
using LightmapTransfer;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common;
using Magic.Gui.Unity;

#pragma warning disable 108, 114

namespace App.Registration
{
	[ProtoContract()]
	public class AchievementContainer
	{
		public AchievementContainer()
		{
		}

		/// <summary>
		/// Empties the three lists in place, so list references already handed out by
		/// AchievementManager's getters see the change.
		/// </summary>
		public void ClearAll()
		{
			this.TournamentAchievements.Clear();
			this.CollectibleAchievements.Clear();
			this.TriggeredAchievements.Clear();
		}

		public void Save()
		{
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					RuntimeTypeModel runtimeTypeModel = AchievementContainer.CreateTypeModel();
					runtimeTypeModel.Serialize(memoryStream, this);
					byte[] buffer = memoryStream.ToArray();
					string encoded = Convert.ToBase64String(buffer);
					Global.LogCategory(LogCat.ACHIEVEMENTS, "saving achievements to profile");
					// Encoded is written and ReceivedAchievements is set before the profile is
					// saved, so both values go out in the same Save call. AchievementManager adds
					// gift values only once ReceivedAchievements is true.
					ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile().Achievements.Encoded = encoded;
					ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile().ReceivedAchievements = true;
					ServiceLocator.Get<OfflineProfileService>().Save();
				}
			}
			catch (Exception ex)
			{
				// Logs the inner exception's message when there is one and otherwise the outer
				// message. The exception is swallowed.
				Global.LogErrorWithException(LogCat.ACHIEVEMENTS, "AchievementManager.CreateSerializedString failed:", ex, null);
				Global.LogErrorCategory(LogCat.ACHIEVEMENTS, "InnerException:\n" + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), null);
			}
		}

		/// <summary>
		/// Registers the derived record types on AchievementRecord under field tags 10, 11 and 12,
		/// so members typed as the base keep their concrete type across a round trip. Save and Load
		/// share this method, and changing a tag would stop previously stored data from reading
		/// back.
		/// </summary>
		private static RuntimeTypeModel CreateTypeModel()
		{
			RuntimeTypeModel runtimeTypeModel = TypeModel.Create();
			runtimeTypeModel[typeof(AchievementRecord)].AddSubType(10, typeof(TriggeredAchievementRecord));
			runtimeTypeModel[typeof(AchievementRecord)].AddSubType(12, typeof(AchievementTournamentEntry));
			runtimeTypeModel[typeof(AchievementRecord)].AddSubType(11, typeof(AchievementTrackEntry));
			return runtimeTypeModel;
		}

		public static AchievementContainer Load()
		{
			string encodedAchievements = ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile().Achievements.Encoded;
			try
			{
				AchievementContainer result = null;
				// Null or empty text means nothing has been saved for this profile yet. An empty
				// container is returned without calling the deserializer.
				if (string.IsNullOrEmpty(encodedAchievements))
				{
					return new AchievementContainer();
				}
				byte[] buffer = Convert.FromBase64String(encodedAchievements);
				MemoryStream source = new MemoryStream(buffer);
				RuntimeTypeModel runtimeTypeModel = AchievementContainer.CreateTypeModel();
				// Passing the null result makes the model create a new instance instead of merging
				// into an existing one.
				result = (AchievementContainer)runtimeTypeModel.Deserialize(source, result, typeof(AchievementContainer));
				Global.LogCategory(LogCat.ACHIEVEMENTS, "Successfully loaded achievements from profile");
				return result;
			}
			catch (Exception ex)
			{
				// Invalid Base64 or unreadable protobuf data ends up here, and the caller gets an
				// empty container.
				Global.LogErrorWithException(LogCat.ACHIEVEMENTS, "Achievements.Load(): deserialization failed:", ex, null);
				Global.LogErrorCategory(LogCat.ACHIEVEMENTS, "Achievements:\n" + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), null);
				Global.LogCategory(LogCat.ACHIEVEMENTS, "returning empty Achievements");
				return new AchievementContainer();
			}
		}

		/// <summary>
		/// Tags 1, 2 and 3 are each list's identity in the stored data. They are independent of
		/// declaration order, so changing a tag breaks stored data but renaming a field does not.
		/// </summary>
		[ProtoMember(1)]
		public List<AchievementTrackEntry> TournamentAchievements = new List<AchievementTrackEntry>();
		[ProtoMember(3)]
		public List<AchievementTournamentEntry> CollectibleAchievements = new List<AchievementTournamentEntry>();
		[ProtoMember(2)]
		public List<TriggeredAchievementRecord> TriggeredAchievements = new List<TriggeredAchievementRecord>();
	}
}
