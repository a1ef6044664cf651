using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using UnityEngine;

using Magic.Game.Common.Profile;

using App.Commands;
using App.Globals;
using Geometry;
using LightmapTransfer;

namespace App.Flow
{
	public class OfflineProfileService : ProfileStore<XmlOfflineProfiles>
	{
		/// <summary>
		/// Method that returns the profile matching the nickname of the current player. If no such profile exists, it is created.
		/// </summary>
		/// <returns>Profile of the current player.</returns>
		public XmlOfflineProfile GetPlayerProfile()
		{
			if(GetConfig().ProfilList == null) { GetConfig().ProfilList = new List<XmlOfflineProfile>(); }

			string wishNick = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Nickname;
			XmlOfflineProfile profile = GetConfig().ProfilList.Find (p => p.Nickname.Equals (wishNick));

			// create the profile if none with this name exists
			if(profile == null)
			{
				profile =  GetOrCreateProfile(wishNick);
			}

			return profile;
		}

		/// <summary>
		/// Method that returns the default profile. Method will return null if no default profile currently exist.
		/// </summary>
		/// <returns>Default profile.</returns>
		public XmlOfflineProfile GetDefaultProfile()
		{
			if(GetConfig() != null)
			{
				return GetConfig().DefaultProfile;
			}
			else
			{
				Global.Touch();
				return null;
			}
		}

		/// <summary>
		/// Method that returns the profile with the given name. Method uses the name as identifier for the profile and creates it from the default profile if no such profile exist.
		/// </summary>
		/// <param name="name">Name of the player profile.</param>
		/// <returns>Return player profile.</returns>
		public XmlOfflineProfile GetOrCreateProfile(string name)
		{
			// select player profile
			XmlOfflineProfile player = null;
			for(int i=0;i<GetConfig().ProfilList.Count;i++)
			{
				if(GetConfig().ProfilList[i].Nickname == name)
				{
					player = GetConfig().ProfilList[i];
					break;
				}
			}

			// create player profile if none exist
			if(player == null)
			{
				player = CreateProfile(name);
				if(player == null) { return null; }
				GetConfig().ProfilList.Add(player);
				if(player.IsDefaultProfile == false){
				    RemoveDefaultProfiles();
                }
			}

			return player;
		}

		/// <summary>
		/// Methodt that tryies to create a new profile.
		/// </summary>
		/// <param name="name">Name of the player profile to create.</param>
		public virtual XmlOfflineProfile CreateProfile(string name)
		{
			XmlOfflineProfile defaultProfile = GetDefaultProfile();
			if(defaultProfile == null)
			{
				Global.Touch();
				return null;
			}

			XmlOfflineProfile profile = Global.ProtoClone<XmlOfflineProfile>(defaultProfile);
			profile.Nickname = name;
			return profile;
		}

		/// <summary>
		/// Method that returns the profile of the current player renamed to the given name.
		/// </summary>
		/// <param name="name">New name of the player profile.</param>
		public XmlOfflineProfile SwitchProfile(string name)
		{
			// try selecting profile
			XmlOfflineProfile profile = GetPlayerProfile();

			profile.Nickname = name;
			return profile;
		}

		/// <summary>
		/// Method that removes all default profiles from the current profile list.
		/// </summary>
		private void RemoveDefaultProfiles()
		{
			for (int i = 0; i < GetConfig().ProfilList.Count; i++) 
			{
				if(GetConfig().ProfilList[i].IsDefaultProfile)
				{
					GetConfig().ProfilList.RemoveAt(i);
					i--;
				}
			}
		}
	}
}
