/*
 * Keeps the list of stored profiles and the index of the selected one, and offers selecting,
 * logging in, cycling, updating and deleting. Every method reads the list through GetConfig.
 * Changes to the selection or the list are announced with a ProfileChangedMessage broadcast. Login
 * also makes sure a matching offline profile exists through OfflineProfileService.
 */
namespace App.Flow {
	using Magic.Game.Common.Profile;
	using UnityEngine;
	using System.Collections.Generic;
	using System.Linq;
	using Configuration;
	using Geometry;
	using LightmapTransfer;

	public class ProfileManager : ProfileStore<XmlProfiles> {
        private static System.Predicate<Magic.Game.Common.Profile.XmlProfile> NonDefaultPredicate = (Magic.Game.Common.Profile.XmlProfile k) => !k.IsDefaultProfile;

		public XmlProfile GetCurrentProfile() {
                // With no profiles, SetData(null) is called before the list is checked again. If
                // the list is still null or empty afterwards, the result is null.
                if ((GetConfig().ProfilList == null) || (GetConfig().ProfilList.Count == 0))
                {
					SetData(null);
				}
				if ((GetConfig().ProfilList != null) && (GetConfig().ProfilList.Count > 0)) { 
					// The stored index is clamped and written back. For example, index 5 with 3
					// profiles becomes 2.
					GetConfig().CurrentProfile = Mathf.Clamp(GetConfig().CurrentProfile, 0, GetConfig().ProfilList.Count - 1);
					return GetConfig().ProfilList[GetConfig().CurrentProfile];
				}
				return null;
		}

		public virtual XmlProfile Login(string nickname, string hashedPwd) {
			XmlProfile result = null;
			for (int i = 0; i < GetConfig().ProfilList.Count; ++i) {
                if (GetConfig().ProfilList[i].Player.Nickname == nickname)
                {
					// An existing nickname selects that profile and overwrites its stored password
					// with the new hash.
					result = GetConfig().ProfilList[GetConfig().CurrentProfile = i];
					result.Player.Password = hashedPwd;
					break;
				}
			}
			var message = new ProfileChangedMessage();
			if (result == null) {
				GetConfig().ProfilList.Add(new XmlProfile(nickname, hashedPwd));
				GetConfig().CurrentProfile = GetConfig().ProfilList.Count - 1;
				// Adding a real profile removes all default profiles. CurrentProfile is corrected
				// while they are removed, so it still points at the new entry.
				RemoveDefaultProfilesIfUnnecessary();
				result = GetConfig().ProfilList[GetConfig().CurrentProfile];
				message.IsNewProfile = true;
			}
			GameMessage.Broadcast(message, true);
			ServiceLocator.Get<OfflineProfileService>().GetOrCreateProfile(nickname);

			return result;
		}

		public XmlProfile NextProfile()
        {
			// This needs a non-empty list, because a count of zero makes the modulo throw. For
			// example, index 2 of 3 wraps to 0.
			GetConfig().CurrentProfile = (++GetConfig().CurrentProfile) % GetConfig().ProfilList.Count;
			return this.GetCurrentProfile();
		}

		public XmlProfile PreviousProfile ()
        {
			// Adding the count before the modulo keeps the index non-negative. For example, index
			// 0 of 3 gives (-1 + 3) % 3 = 2.
			GetConfig().CurrentProfile = (--GetConfig().CurrentProfile + GetConfig().ProfilList.Count) % GetConfig().ProfilList.Count;
			return this.GetCurrentProfile();
		}
		
		public bool HasNonDefaultProfiles() {
            return ((LoadedData != null) && (LoadedData.ProfilList != null) && (LoadedData.ProfilList.Count > 0) && (LoadedData.ProfilList.Find(NonDefaultPredicate) != null));
		}

        public void DeleteCurrentProfile()
        {
			GetConfig().ProfilList.Remove(GetCurrentProfile());
            if (GetConfig().ProfilList.Count > 0)
            {
				// Deleting the last entry wraps the selection to the first. For example, deleting
				// index 2 of 3 leaves 2 profiles, and 2 % 2 = 0.
				GetConfig().CurrentProfile = (GetConfig().CurrentProfile % GetConfig().ProfilList.Count);
			}
			GameMessage.Broadcast(new ProfileChangedMessage(), true);
		}

        public virtual XmlProfile UpdateCurrentProfile(string nickname, string hashedPwd) {
            // The stored index is used without clamping, unlike in GetCurrentProfile.
            XmlProfile xmlProfile = GetConfig().ProfilList[GetConfig().CurrentProfile];
			xmlProfile.Player.Nickname = nickname;
			xmlProfile.Player.Password = hashedPwd;
			ServiceLocator.Get<OfflineProfileService>().SwitchProfile(nickname);
			return xmlProfile;
		}

		private void RemoveDefaultProfilesIfUnnecessary () {
			// Stepping i back after RemoveAt re-checks the element that moved into the freed slot.
			// For example, [Default, A, New] with index 2 becomes [A, New] with index 1.
			for (int i = 0; i < GetConfig().ProfilList.Count; ++i) {
				if (GetConfig().ProfilList[i].IsDefaultProfile) {
					GetConfig().ProfilList.RemoveAt(i);
					if (i < GetConfig().CurrentProfile) {
						--GetConfig().CurrentProfile;
					}
					--i;
				}
			}
		}

        public class ProfileChangedMessage
        {
            public bool IsNewProfile;
        }
    }
}
