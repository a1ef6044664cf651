/*
 * Keeps the set of triggered achievement ids in serialized form in TempTriggered. The value is
 * Base64 of UTF-8 text made of ids, each followed by ";". For example, ids 3 and 7 become "3;7;"
 * before encoding. The in-memory set is built lazily on first access and re-encoded on every new
 * id.
 */
namespace Magic.Game.Common.Profile {
    using ProtoBuf;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml.Serialization;

    [XmlType("Achievements"), ProtoContract]
	public class XmlAchievements {
		[ XmlAttribute, ProtoMember(2) ]
		public string Encoded;
		[ XmlAttribute, ProtoMember(1) ]
        public string TempTriggered;
        private HashSet<int> triggered;

		public void AddTriggeredAchievement(int type) {
			InitializeTempTriggered();
			// Adding an id that is already present changes nothing. A new id rebuilds the whole
			// string from the set; the order follows the HashSet's enumeration.
			if (!this.triggered.Contains(type)) {
                this.triggered.Add(type);
				string str = string.Empty;
				foreach (int num in this.triggered) {
					str = str + num + ";";
				}
				string str2 = Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
				this.TempTriggered = str2;
			}
		}


		private void InitializeTempTriggered() {
			// The set is read from TempTriggered only once. A later change to TempTriggered is not
			// read again while the set exists.
			if (this.triggered == null) {
				this.triggered = new HashSet<int>();
				SyncTempTriggeredToXml();
			}
		}
		private void SyncTempTriggeredToXml() {
            this.triggered.Clear();
			if (!string.IsNullOrEmpty(this.TempTriggered)) {
				byte[] bytes = Convert.FromBase64String(this.TempTriggered);
				string input = Encoding.UTF8.GetString(bytes);
				string[] strArray2 = input.Split(new char[] { ';' });
				for (int i = 0; i < strArray2.Length; i++) {
					// Splitting on ";" leaves an empty last piece after the trailing separator,
					// and that piece is skipped.
					if (strArray2[i].Length > 0) {
                        this.triggered.Add(Convert.ToInt32(strArray2[i]));
					}
				}
			}
        }

        /// <summary>
        /// This returns the live set, so changes made by the caller are not written back into
        /// TempTriggered.
        /// </summary>
        public HashSet<int> GetTempTriggeredAchievements() {
			InitializeTempTriggered();
            return triggered;
		}

		public bool HasTriggeredAchievement(int id) {
        	return GetTempTriggeredAchievements().Contains(id);
		}
    }
}
