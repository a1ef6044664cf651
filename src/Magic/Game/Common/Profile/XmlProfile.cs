/*
 * Defines a stored profile: a player record plus string dictionaries for controls and settings. It
 * also offers helpers that write a color as "r-g-b" text and read it back.
 */
namespace Magic.Game.Common.Profile {
	using ProtoBuf;
	using UnityEngine;
	using System.Collections.Generic;
	using System.Xml.Serialization;
	using App.Globals;

	[ProtoContract]
	[XmlType("Profile")]
	public class XmlProfile {

        [XmlIgnore]
        public bool IsDefaultProfile
        {
			get
			{
				// This needs Player to be set. The parameterless constructor leaves it null.
				return this.Player.Nickname == "DefaultUser";
			}
		}

		[ProtoMember(2)] public XmlPlayer Player;
		[ProtoMember(1)] public XmlDictionary<string> Controls = new XmlDictionary<string>();
		[ProtoMember(3)] public XmlDictionary<string> Settings = new XmlDictionary<string>();
		
		public XmlProfile () {
		}
		
		public XmlProfile (string nickname, string encodedPwd) {
			this.Player = new XmlPlayer() {
				Nickname = nickname,
				Password = encodedPwd
			};
		}

		public XmlProfile (string nickname, string socialId, SocialNetworkType socialNetworkType) {
			this.Player = new XmlPlayer() {
				Nickname = nickname,
				SocialId = socialId,
				SocialNetworkType = (int)socialNetworkType
			};
		}

        public static Color ColorFromString(string colorString)
        {
            bool xSuccess = false;
            float x = 0;
			// Text without a "-" is rejected at once with a log entry, and white is returned.
			if((string.IsNullOrEmpty(colorString)) || (!colorString.Contains("-"))) {
                Global.LogErrorMessage("ColorFromString: Error - corrupt colorString: '" + colorString + "'", null);
				return Color.white;
			}
			var colorSplit = colorString.Split('-');
			var components = new List<float>();
			// Each of the three channels falls back to 1 when it is missing or does not parse. For
			// example, "0.5-x" gives (0.5, 1, 1).
			for(int i = 0; i < 3; i++) {
				xSuccess = false;
				if(colorSplit.Length > i) {
                    xSuccess = float.TryParse(colorSplit[i],out x);
                    if (xSuccess)
                    {
						components.Add(x);
                    }
                }

                if (!xSuccess)
                {
					components.Add(1.0f);
				}
			}
			// Alpha is always 1, and ColorToString does not write it out.
			return new Color(components[0],components[1],components[2],1.0f);
		}

		public static string ColorToString(Color c) {
			// The floats are formatted with the current culture, and ColorFromString's TryParse
			// also uses the current culture.
			return ""+c.r+"-"+c.g+"-"+c.b;
		}
    }
}
