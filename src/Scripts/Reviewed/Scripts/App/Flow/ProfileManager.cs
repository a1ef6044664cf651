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
                if ((GetData().ProfilList == null) || (GetData().ProfilList.Count == 0))
                {
					SetData(null);
				}
				if ((GetData().ProfilList != null) && (GetData().ProfilList.Count > 0)) { 
					GetData().CurrentProfile = Mathf.Clamp(GetData().CurrentProfile, 0, GetData().ProfilList.Count - 1);
					return GetData().ProfilList[GetData().CurrentProfile];
				}
				return null;
		}

		public virtual XmlProfile Login(string nickname, string hashedPwd) {
			XmlProfile result = null;
			for (int i = 0; i < GetData().ProfilList.Count; ++i) {
                if (GetData().ProfilList[i].Player.Nickname == nickname)
                {
					result = GetData().ProfilList[GetData().CurrentProfile = i];
					result.Player.Password = hashedPwd;
					break;
				}
			}
			var message = new ProfileChangedMessage();
			if (result == null) {
				GetData().ProfilList.Add(new XmlProfile(nickname, hashedPwd));
				GetData().CurrentProfile = GetData().ProfilList.Count - 1;
				RemoveDefaultProfilesIfUnnecessary();
				result = GetData().ProfilList[GetData().CurrentProfile];
				message.IsNewProfile = true;
			}
			GameMessage.Broadcast(message, true);
			ServiceLocator.Get<OfflineProfileService>().GetOrCreateProfile(nickname);

			return result;
		}

		public XmlProfile NextProfile()
        {
			GetData().CurrentProfile = (++GetData().CurrentProfile) % GetData().ProfilList.Count;
			return this.GetCurrentProfile();
		}

		public XmlProfile PreviousProfile ()
        {
			GetData().CurrentProfile = (--GetData().CurrentProfile + GetData().ProfilList.Count) % GetData().ProfilList.Count;
			return this.GetCurrentProfile();
		}
		
		public bool HasNonDefaultProfiles() {
            return ((LoadedData != null) && (LoadedData.ProfilList != null) && (LoadedData.ProfilList.Count > 0) && (LoadedData.ProfilList.Find(NonDefaultPredicate) != null));
		}

        public void DeleteCurrentProfile()
        {
			GetData().ProfilList.Remove(GetCurrentProfile());
            if (GetData().ProfilList.Count > 0)
            {
				GetData().CurrentProfile = (GetData().CurrentProfile % GetData().ProfilList.Count);
			}
			GameMessage.Broadcast(new ProfileChangedMessage(), true);
		}

        public virtual XmlProfile UpdateCurrentProfile(string nickname, string hashedPwd) {
            XmlProfile xmlProfile = GetData().ProfilList[GetData().CurrentProfile];
			xmlProfile.Player.Nickname = nickname;
			xmlProfile.Player.Password = hashedPwd;
			ServiceLocator.Get<OfflineProfileService>().SwitchProfile(nickname);
			return xmlProfile;
		}

		private void RemoveDefaultProfilesIfUnnecessary () {
			for (int i = 0; i < GetData().ProfilList.Count; ++i) {
				if (GetData().ProfilList[i].IsDefaultProfile) {
					GetData().ProfilList.RemoveAt(i);
					if (i < GetData().CurrentProfile) {
						--GetData().CurrentProfile;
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
