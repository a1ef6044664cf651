/*
 * Collects per-profile race results and ad slot statistics, stores them in the user config and
 * packs them into a report request. ProfileStatsManager owns the list of ProfileStats and the
 * current one. Before saving, reporting or switching, the current profile pulls pending figures
 * from every registered ad slot. Each ProfileStats serializes to a five-field comma string: the
 * slot part is a byte-reversed binary block with a CRC32 trailer, and the player part is Base64
 * text of semicolon records. AdPolygon fits a least-squares affine map from 2D corners to 3D
 * vertices and merges polygons that share a vertex, and ProfileServiceBase is an abstract service
 * contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LightmapTransfer;
using App.Flow;
using App.Globals;
using App.Requests;
using Magic.Game.Common;
using User = Magic.Game.Common.User;
using UnityEngine;
using System.Security.Cryptography;


namespace Geometry {
    /// <summary>
    /// Owns every known ProfileStats plus the one receiving live data; the list in
    /// UserConfigSection is the persistent copy, rewritten only by SaveProfiles.
    /// </summary>
    public class ProfileStatsManager {
        /// <summary>
        /// Null until the first SwitchProfile; BuildStatsReport and SaveProfiles compare against it
        /// by reference to decide which profile fetches slot data.
        /// </summary>
        protected ProfileStats CurrentProfile;
        protected List<ProfileStats> Profiles = new List<ProfileStats>();


        public ProfileStatsManager() {

            // Loading here means the UserConfigSection service must already be registered with
            // ServiceLocator when the manager is constructed.
            LoadProfiles();
        }

        /// <summary>
        /// Empties the stats of every profile but keeps the profiles, their names and
        /// CurrentProfile; the stored config only changes on the next SaveProfiles.
        /// </summary>
        public void ClearAllProfiles() {
            foreach (ProfileStats profile in Profiles) {

                profile.ClearStats();
            }
        }

        public ProfileStats GetCurrentProfile() {
            return this.CurrentProfile;
        }

        /// <summary>
        /// Returns null when there are no profiles or none holds data yet; otherwise returns one
        /// request whose text is the profiles' command strings joined by semicolons, tagged with
        /// the catalog edition id.
        /// </summary>
        public StatsDigaRequest BuildStatsReport(ServiceLocator requester) {
            if (this.Profiles.Count == 0) return null;
            // Checked before the current profile fetches its live slot data, so figures still held
            // only by the ad slots do not make this true.
            bool hasData = this.Profiles.Aggregate(false, (current, item) => current || item.HasData());
            if (!hasData) return null;
            string text = "";
            string edition = ServiceLocator.Get<TrackCatalog>().Edition.Id;
            for (int i = 0; i < this.Profiles.Count; i++) {
                // The current profile pulls pending slot data into itself first so the report
                // includes what accrued since the last fetch.
                if (this.Profiles[i] == CurrentProfile) this.Profiles[i].FetchSlotData();
                if (this.Profiles[i].HasData()) {
                    text += this.Profiles[i].ToCommandString();
                }

                // The separator follows every profile except the last, whether or not that profile
                // wrote text: with three profiles where only the middle one has data X, the text
                // is ";X;".
                if (i < this.Profiles.Count - 1) {
                    text += ";";
                }
            }
            StatsDigaRequest request = new StatsDigaRequest(requester, text, edition);
            return request;
        }

        /// <summary>
        /// Each stored entry goes through FromCommandString; entries with a wrong field count, a
        /// version mismatch or a CRC mismatch come back null and are skipped. Invalid Base64 throws
        /// FormatException from Convert, which nothing here catches. Profiles are appended without
        /// clearing the list first.
        /// </summary>
        public void LoadProfiles() {
            UserConfigSection userConfig = ServiceLocator.Get<UserConfigSection>();
            foreach (string command in userConfig.GetConfig().ProfileStats) {
                ProfileStats profile = ProfileStats.FromCommandString(command);
                if (profile != null)
                    this.Profiles.Add(profile);
            }
        }

        /// <summary>
        /// Rebuilds the config list from scratch: profiles without data are left out of it but stay
        /// in memory, and the current profile fetches live slot data first so that data is saved
        /// with it.
        /// </summary>
        public void SaveProfiles() {
            UserConfigSection userConfig = ServiceLocator.Get<UserConfigSection>();
            userConfig.GetConfig().ProfileStats.Clear();
            foreach (ProfileStats profile in this.Profiles)
            {
                if (profile == this.CurrentProfile) profile.FetchSlotData();

                if (profile.HasData())
                {
                    // ToCommandString also drops slots whose times and integrals sum to zero, so
                    // saving changes the profile in memory.
                    string item = profile.ToCommandString();
                    userConfig.GetConfig().ProfileStats.Add(item);
                }
            }
        }

        /// <summary>
        /// The outgoing profile fetches its slot data before the registry flushes the slots, so
        /// figures gathered under it are credited to it and not to the next profile.
        /// </summary>
        public void SwitchProfile(string profileName, bool isRegistered) {
            if (this.CurrentProfile != null) {
                this.CurrentProfile.FetchSlotData();
            }
            AdSlotRegistry registry = ServiceLocator.Get<AdSlotRegistry>();
            registry.FlushSlots();
            this.CurrentProfile = null;
            // Takes the first profile whose name is equal by string ==, which is ordinal and
            // case-sensitive; any later profile with the same name is never selected.
            foreach (ProfileStats current in from c in this.Profiles where c.GetProfileName()==profileName select c) {
                Global.LogCategoryMessage(LogCat.DIGA, "switching to profile '" + profileName + "'", null);
                this.CurrentProfile = current;
                break;
            }

            // isRegistered is only used here; an existing profile keeps the registration flag it
            // was loaded or created with.
            if (this.CurrentProfile == null) {
                Global.LogCategoryMessage(LogCat.DIGA, "creating new profile '" + profileName + "'", null);
                this.CurrentProfile = new ProfileStats(profileName, isRegistered);
                this.Profiles.Add(this.CurrentProfile);
            }
        }

    }












    /// <summary>
    /// Per-profile statistics: a list of ad slot records and a list of merged race rows, serialized
    /// as "name,registeredFlag,slotBlock,statsBlock,StatsVersion", for example
    /// "guest,0,&lt;base64&gt;,&lt;base64&gt;,2".
    /// </summary>
    public class ProfileStats {
        /// <summary>
        /// Written at the start of the binary slot block; DecodeSlotData rejects any other value,
        /// so changing it makes every stored profile fail to load.
        /// </summary>
        public const int DataVersion = 4;
        /// <summary>
        /// Trailer of the whole command string; InitFromCommandString rejects entries whose last
        /// field differs.
        /// </summary>
        public const int StatsVersion = 2;
        protected string ProfileName;
        protected bool IsRegistered;
        protected List<SlotStats> Slots = new List<SlotStats>();
        protected List<PlayerStats2> PlayerStats = new List<PlayerStats2>();

        /// <summary>
        /// Statistics for one ad slot, keyed by slot id, ad group id and banner id; Times and
        /// Integrals each hold one value per index 0 to 4, as read from AdStatistics.
        /// </summary>
        public class SlotStats {
            public int BannerId;
            public int AdGroupId;
            public Vector2 Position;
            public int SlotId;
            public float[] Integrals = new float[5];
            public float[] Times = new float[5];

            /// <summary>
            /// Snapshot constructor: copies the slot identity and ground position, then takes the
            /// slot's pending AdStatistics; if there are none, both arrays stay zero.
            /// </summary>
            public SlotStats(AdSlotBase slot) {
                this.SlotId = slot.Id;


                this.AdGroupId = slot.AdGroup.Id;
                this.BannerId = slot.AdGroup.BannerId;
                // World x and z are stored as the Vector2's x and y, and height is dropped.
                this.Position = new Vector2(slot.transform.position.x, slot.transform.position.z);


                AdStatistics ad = slot.TakeAd();
                float num = 0f;
                if (ad != null) {
                    for (int i = 0; i < 5; i++) {
                        this.Integrals[i] = ad.GetIntegral(i);
                        this.Times[i] = ad.GetTime(i);
                        num += ad.GetIntegral(i);
                    }
                }
                if (num > 0f) {
                    Global.LogCategoryMessage(LogCat.DIGA, string.Format("new data for slot {0} group {1} integral = {2}", new object[]{
                                    this.SlotId,
                                    this.AdGroupId,
                                    num
                                }), null);
                }
            }


            /// <summary>
            /// Used by DecodeSlotData, which fills every field from the binary block.
            /// </summary>
            public SlotStats() {
            }

            /// <summary>
            /// Adds the slot's pending per-index times and integrals to this record only when all
            /// three ids match; otherwise it returns false and takes nothing. A stored Times[0] of
            /// 2.5 plus a new 1.5 gives 4.0.
            /// </summary>
            public bool TryAccumulate(AdSlotBase adSlot) {
                if (this.SlotId == adSlot.Id && this.AdGroupId == adSlot.AdGroup.Id && this.BannerId == adSlot.AdGroup.BannerId) {

                    AdStatistics ad = adSlot.TakeAd();
                    float num = 0f;
                    if (ad != null) {
                        for (int j = 0; j < 5; j++) {
                            this.Integrals[j] += ad.GetIntegral(j);
                            this.Times[j] += ad.GetTime(j);
                            num += ad.GetIntegral(j);
                        }
                    }
                    if (num > 0f) {
                        Global.LogCategoryMessage(LogCat.DIGA, string.Format("adding data for slot {0} group {1} banner {2} integral = {3}", new object[]{
                                        this.SlotId,
                                        this.AdGroupId,
                                        this.BannerId,
                                        num
                                    }), null);
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Same three-id test as TryAccumulate, without taking the slot's statistics.
            /// </summary>
            public bool Matches(AdSlotBase slot) {
                return slot.Id == this.SlotId && slot.AdGroup.Id == this.AdGroupId && slot.AdGroup.BannerId == this.BannerId;
            }

        }

        /// <summary>
        /// One aggregate row of race results: TrackId, TournamentId, Weather, IsUnknownRace and
        /// RaceClass form the key, and the other fields are totals or maxima.
        /// </summary>
        public class PlayerStats2 {
            public int Meters = 0, IsUnknownRace = 0, Time = 0, RaceClass = 0, TournamentId = -1, Weather = 0, Finishes = 0, Laps = 0, MaxJumpDist = 0, Crashes = 0;

            public int Starts = 0, TopSpeed = 0, TrackId = 0;
            /// <summary>
            /// Used only by FromString, which fills the fields from a stored record.
            /// </summary>
            private PlayerStats2() {
            }
            /// <summary>
            /// Initializes a new instance of the PlayerStats class.
            /// </summary>
            /// <param name="trackID">in-game track</param>
            /// <param name="tournamentID">in-game tournament</param>
            /// <param name="weatherID">use 0 if no weather available.</param>
            /// <param name="gameModeClass">current car class</param>
            /// <param name="raceType"></param><param name="time"></param><param name="meters"></param><param name="starts"></param><param name="finishes"></param><param name="laps"></param><param name="topSpeed"></param><param name="maxJumpDist"></param><param name="crashes"></param>
            public PlayerStats2(int trackID, int tournamentID, int weatherID, Magic.Game.Common.User.GameMode gameModeClass, Magic.Game.Common.User.RaceType raceType, int time, int meters, int starts, int finishes, int laps, int topSpeed, int maxJumpDist, int crashes) {
                // The game mode enum is stored as its integer value.
                RaceClass = (int)gameModeClass;
                TrackId = trackID;
                TournamentId = tournamentID;
                Weather = weatherID;
                IsUnknownRace = 0;
                // The race type itself is not kept; IsUnknownRace only records 1 when it was zero
                // or UNDEFINED, and 0 otherwise.
                if ((int)raceType == 0 || raceType == Magic.Game.Common.User.RaceType.UNDEFINED) {
                    IsUnknownRace = 1;
                }
                Time = time;
                Meters = meters;
                Starts = starts;
                Finishes = finishes;
                Laps = laps;
                TopSpeed = topSpeed;
                MaxJumpDist = maxJumpDist;
                Crashes = crashes;

                Global.LogCategoryMessage(LogCat.DIGA, "creating player stats track=" + trackID + " tournament=" + tournamentID + " weather=" + Weather + " raceClass=" + gameModeClass + " mode=" + IsUnknownRace + " time=" + time + " meters=" + meters + " starts=" + starts + " finishes=" + finishes + " laps=" + laps + " topspeed=" + topSpeed + " maxjumpdist=" + maxJumpDist + " crashes=" + crashes, null);
            }

            /// <summary>
            /// Leaves this row unchanged and returns false when the keys differ. Otherwise counters
            /// are summed and TopSpeed and MaxJumpDist keep the larger value: Laps 3 and 2 give 5,
            /// and top speeds 180 and 170 give 180.
            /// </summary>
            public bool Merge(PlayerStats2 other) {
                if (!other.IsSameKey(this)) {
                    return false;
                }
                this.Time += other.Time;
                this.Meters += other.Meters;
                this.Starts += other.Starts;
                this.Finishes += other.Finishes;
                this.Laps += other.Laps;
                this.Crashes += other.Crashes;
                if (other.TopSpeed > this.TopSpeed) {
                    this.TopSpeed = other.TopSpeed;
                }
                if (other.MaxJumpDist > this.MaxJumpDist) {
                    this.MaxJumpDist = other.MaxJumpDist;
                }
                Global.LogCategoryMessage(LogCat.DIGA, "adding player stats time=" + Time + " meters=" + Meters + " starts=" + Starts + " finishes=" + Finishes + " laps=" + Laps + " crashes=" + Crashes + " topspeed=" + TopSpeed + " maxjumpdist=" + MaxJumpDist, null);
                return true;
            }

            /**
         * Initializes a new instance of the PlayerStats class.
         * @param	CommandString build by ToDataString()
         */
            public static PlayerStats2 FromString(string commandString) {
                // Returns null rather than a partly parsed row when the record has the wrong field
                // count or a field fails to parse.
                PlayerStats2 stats = new PlayerStats2();
                if (stats.ReadFromString(commandString)) {
                    return stats;
                }
                return null;
            }

            /// <summary>
            /// Thirteen integers separated by semicolons, in the order ReadFromString expects:
            /// track, tournament, weather, class, unknown flag, time, meters, starts, finishes,
            /// laps, top speed, jump distance, crashes. For example
            /// "5;-1;0;2;0;120;3000;1;1;3;180;12;0".
            /// </summary>
            public string ToDataString() {
                string text = string.Empty;
                text = string.Concat(text, this.TrackId, ";");
                text = string.Concat(text, this.TournamentId, ";");
                text = string.Concat(text, this.Weather, ";");
                text = string.Concat(text, this.RaceClass, ";");
                text = string.Concat(text, this.IsUnknownRace, ";");
                text = string.Concat(text, this.Time, ";");
                text = string.Concat(text, this.Meters, ";");
                text = string.Concat(text, this.Starts, ";");
                text = string.Concat(text, this.Finishes, ";");
                text = string.Concat(text, this.Laps, ";");
                text = string.Concat(text, this.TopSpeed, ";");
                text = string.Concat(text, this.MaxJumpDist, ";");
                // There is no trailing semicolon, so Split yields exactly 13 parts.
                text += this.Crashes;
                return text;
            }

            /// <summary>
            /// Rows with equal keys are merged by ProfileStats.AddStats instead of being stored
            /// separately.
            /// </summary>
            public bool IsSameKey(PlayerStats2 h2) {
                return this.TrackId == h2.TrackId && this.TournamentId == h2.TournamentId && this.Weather == h2.Weather && this.IsUnknownRace == h2.IsUnknownRace && this.RaceClass == h2.RaceClass;
            }

            /// <summary>
            /// Read and extract information from given string (String must be built before with ToDataString())
            /// </summary>
            /// <param name="commandString">String containing player-stats information</param>
            /// <returns></returns>
            public bool ReadFromString(string commandString) {
                string[] array = commandString.Split(new char[] {
                    ';'
                });
                // Any extra or missing semicolon in a record fails the whole record.
                if (array.Length != 13) {
                    Global.LogErrorCategory(LogCat.DIGA, "PlayerStats:ReadFromString: could not parse string, wrong element count.", null);
                    return false;
                }
                // The && chain stops at the first field that fails to parse and leaves later
                // fields at their previous values; the false result makes FromString discard the
                // row.
                bool flag = true;
                flag = (flag && int.TryParse(array[0], out this.TrackId));
                flag = (flag && int.TryParse(array[1], out this.TournamentId));
                flag = (flag && int.TryParse(array[2], out this.Weather));
                flag = (flag && int.TryParse(array[3], out this.RaceClass));
                flag = (flag && int.TryParse(array[4], out this.IsUnknownRace));
                flag = (flag && int.TryParse(array[5], out this.Time));
                flag = (flag && int.TryParse(array[6], out this.Meters));
                flag = (flag && int.TryParse(array[7], out this.Starts));
                flag = (flag && int.TryParse(array[8], out this.Finishes));
                flag = (flag && int.TryParse(array[9], out this.Laps));
                flag = (flag && int.TryParse(array[10], out this.TopSpeed));
                flag = (flag && int.TryParse(array[11], out this.MaxJumpDist));
                flag = (flag && int.TryParse(array[12], out this.Crashes));
                if (!flag) {
                    Global.LogErrorCategory(LogCat.DIGA, "9", null);
                }
                Global.LogCategoryMessage(LogCat.DIGA, "creating player stats track=" + TrackId + " tournament=" + TournamentId + " weather=" + Weather + "raceClass=" + RaceClass + " mode=" + IsUnknownRace + " time=" + Time + " meters=" + Meters + " starts=" + Starts + " finishes=" + Finishes + " laps=" + Laps + " topspeed=" + TopSpeed + " maxjumpdist=" + MaxJumpDist + " crashes=" + Crashes, null);
                return flag;
            }



        }

        /// <summary>
        /// Used by FromCommandString; InitFromCommandString then sets the name and the flag.
        /// </summary>
        private ProfileStats() {
        }



        public ProfileStats(string profileName, bool isRegistered) {
            this.ProfileName = profileName;
            this.IsRegistered = isRegistered;
        }


        /// <summary>
        /// Builds a row from one race's results, then merges it into the first stored row with the
        /// same key or appends it when none matches. Rows added only through here therefore have
        /// unique keys.
        /// </summary>
        public void AddStats(int trackID, int tournamentID, int weatherID, Magic.Game.Common.User.GameMode gameModeClass, Magic.Game.Common.User.RaceType raceType, int time, int meters, int starts, int finishes, int laps, int topSpeed, int maxJumpDist, int crashes) {
            PlayerStats2 stats = new PlayerStats2(trackID, tournamentID, weatherID, gameModeClass, raceType, time, meters, starts, finishes, laps, topSpeed, maxJumpDist, crashes);
            foreach (PlayerStats2 current in from c in PlayerStats where c.IsSameKey(stats) select c) {
                current.Merge(stats);
                // Returning after the first merge stops the lazy query from being enumerated
                // further.
                return;
            }
            PlayerStats.Add(stats);
        }


        /// <summary>
        /// Clearing both lists makes HasData false, so the manager leaves this profile out of saves
        /// and reports until new data arrives.
        /// </summary>
        public void ClearStats() {
            PlayerStats.Clear();
            Slots.Clear();
        }




        /// <summary>
        /// Returns null if the string has the wrong shape, an unexpected version, or slot data that
        /// fails its checks.
        /// </summary>
        public static ProfileStats FromCommandString(string command) {
            ProfileStats profile = new ProfileStats();
            if (profile.InitFromCommandString(command)) {
                return profile;
            }
            return null;
        }

        /// <summary>
        /// Base64 output contains no commas, so the two encoded blocks cannot break the five-way
        /// split in InitFromCommandString; a comma in the profile name would.
        /// </summary>
        public string ToCommandString() {
            string text = this.ProfileName + ",";
            if (this.IsRegistered) {
                Global.LogCategoryMessage(LogCat.DIGA, "player " + this.ProfileName + " is registered", null);
                text += "1,";
            } else {
                Global.LogCategoryMessage(LogCat.DIGA, "player " + this.ProfileName + " is not registered", null);
                text += "0,";
            }
            // EncodeSlotData removes empty slots as a side effect before encoding.
            text = text + this.EncodeSlotData() + ",";
            text = text + this.EncodePlayerStats() + ",";
            text = text + StatsVersion;
            return text;
        }

        public string GetProfileName() {
            return this.ProfileName;
        }

        /// <summary>
        /// True as soon as either list has an entry, including slot records whose values are all
        /// zero until RemoveEmptySlots runs.
        /// </summary>
        public bool HasData() {
            return this.PlayerStats.Count != 0 || this.Slots.Count != 0;
        }

        /// <summary>
        /// Removes slots whose Times and Integrals both sum to zero. The index advances only when
        /// nothing was removed, because RemoveAt shifts the next slot into the current position.
        /// </summary>
        private void RemoveEmptySlots() {
            int num = 0;
            while (num < this.Slots.Count) {
                float num2 = 0f;
                float num3 = 0f;
                for (int i = 0; i < 5; i++) {
                    num2 += this.Slots[num].Times[i];
                    num3 += this.Slots[num].Integrals[i];
                }
                if (num2 == 0f && num3 == 0f) {
                    this.Slots.RemoveAt(num);
                } else {
                    num++;
                }


            }
        }

        /// <summary>
        /// Reads the block written by EncodeSlotData: version, count, count records of 60 bytes,
        /// then a CRC32 of everything before it. Returns false on a CRC or version mismatch; a
        /// block shorter than 4 bytes throws instead.
        /// </summary>
        private bool DecodeSlotData(string data) {
            bool result = true;
            byte[] array = System.Convert.FromBase64String(data);
            // The last 4 bytes hold the checksum, read with the same byte reversal IntToBytes
            // applied, so it can equal a freshly computed one.
            uint num = (uint)this.ReadInt(array, array.Length - 4);
            Crc32Calculator crc = new Crc32Calculator();
            uint num2 = crc.Compute(array, array.Length - 4);
            if (num2 != num) {
                Global.LogErrorCategory(LogCat.DIGA, "DecodeDigaData: crc32 does not match " + num + " , " + num2, null);
                return false;
            }
            int i = 0;
            int num3 = this.ReadInt(array, i);
            i += 4;
            if (num3 != DataVersion) {
                Global.LogErrorCategory(LogCat.DIGA, "DecodeDigaData: version does not match", null);
                return false;
            }
            int num4 = this.ReadInt(array, i);
            i += 4;
            Global.LogCategoryMessage(LogCat.DIGA, "loading " + num4 + " elements for profile '" + this.ProfileName + "'", null);
            // Fields are read in the order EncodeSlotData writes them, each time value directly
            // before the integral of the same index; changing either side alone breaks loading.
            for (int j = 0; j < num4; j++) {
                SlotStats adstats = new SlotStats();
                adstats.SlotId = this.ReadInt(array, i);
                i += 4;
                adstats.AdGroupId = this.ReadInt(array, i);
                i += 4;
                adstats.BannerId = this.ReadInt(array, i);
                i += 4;
                adstats.Position.x = this.ReadFloat(array, i);
                i += 4;
                adstats.Position.y = this.ReadFloat(array, i);
                i += 4;
                float num5 = 0f;
                float num6 = 0f;
                for (int k2 = 0; k2 < 5; k2++) {
                    adstats.Times[k2] = this.ReadFloat(array, i);
                    i += 4;
                    adstats.Integrals[k2] = this.ReadFloat(array, i);
                    i += 4;
                    num5 += adstats.Times[k2];
                    num6 += adstats.Integrals[k2];
                }
                Global.LogCategoryMessage(LogCat.DIGA, string.Concat(new object[]{
                                    "slot ",
                                    adstats.SlotId,
                                    " group ",
                                    adstats.AdGroupId,
                                    " banner ",
                                    adstats.BannerId,
                                    " time ",
                                    num5,
                                    " integral ",
                                    num6
                                }), null);
                this.Slots.Add(adstats);
            }
            return result;
        }

        /// <summary>
        /// Reverses the 4 bytes at offset before BitConverter reads them, undoing FloatToBytes so
        /// values round-trip on the same byte order.
        /// </summary>
        private float ReadFloat(byte[] bytes, int offset) {
            byte[] array = new byte[4];
            for (int i = 0; i < 4; i++) {
                array[3 - i] = bytes[offset + i];
            }
            float result = System.BitConverter.ToSingle(array, 0);
            return result;
        }

        /// <summary>
        /// Same reversal as ReadFloat, paired with IntToBytes.
        /// </summary>
        private int ReadInt(byte[] bytes, int offset) {
            byte[] array = new byte[4];
            for (int i = 0; i < 4; i++) {
                array[3 - i] = bytes[offset + i];
            }
            int result = System.BitConverter.ToInt32(array, 0);
            return result;
        }

        /// <summary>
        /// Decodes Base64 into UTF-8 text of comma-separated ToDataString records. Empty or
        /// unparsable records are logged and skipped without failing the profile. An empty list was
        /// encoded as an empty string, which splits into one empty record.
        /// </summary>
        private bool DecodePlayerStats(string data) {
            bool result = true;
            // Replaces any rows already present rather than adding to them.
            this.PlayerStats.Clear();
            string @string = Encoding.UTF8.GetString(System.Convert.FromBase64String(data));
            string[] array = @string.Split(new char[] {
                ','
            });
            Global.LogCategoryMessage(LogCat.DIGA, "loading " + array.Count<string>() + " player stats", null);
            string[] array2 = array;
            int i = 0;
            while (i<array2.Length) {
                string commandString = array2[i];
                if (commandString.Length > 0) {
                    PlayerStats2 stats = PlayerStats2.FromString(commandString);
                    if (stats != null) {
                        this.PlayerStats.Add(stats);
                    } else {
                        Global.LogCategoryMessage(LogCat.DIGA, "could not create player stats object", null);
                    }
                } else {
                    Global.LogCategoryMessage(LogCat.DIGA, "player stats string is empty", null);
                }
                i++;
            }
            return result;
        }

        /// <summary>
        /// Writes BitConverter's bytes in reverse order; on a little-endian host this puts the
        /// stored block in big-endian order.
        /// </summary>
        private byte[] FloatToBytes(float value) {
            byte[] array = new byte[4];
            byte[] bytes = System.BitConverter.GetBytes(value);
            for (int i = 0; i < 4; i++) {
                array[i] = bytes[3 - i];
            }
            return array;
        }

        /// <summary>
        /// Integer counterpart of FloatToBytes; it also writes the CRC, cast to int bit for bit.
        /// </summary>
        private byte[] IntToBytes(int value) {
            byte[] array = new byte[4];
            byte[] bytes = System.BitConverter.GetBytes(value);
            for (int i = 0; i < 4; i++) {
                array[i] = bytes[3 - i];
            }
            return array;
        }

        /// <summary>
        /// Pulls pending statistics from every registered ad slot into this profile through
        /// UpdateSlot.
        /// </summary>
        internal void FetchSlotData() {
            Global.LogCategoryMessage(LogCat.DIGA, "fetching data for profile '" + this.ProfileName + "'", null);
            AdSlotRegistry registry = ServiceLocator.Get<AdSlotRegistry>();
            foreach (AdSlotBase current in registry.Slots) {

                this.UpdateSlot(current);

            }
        }

        /// <summary>
        /// Accumulates into the first matching record, or adds a new record when none matches and
        /// slot.AdGroup converts to true. Either way the slot's statistics are taken before FlushAd
        /// is called on it.
        /// </summary>
        internal void UpdateSlot(AdSlotBase slot) {
            bool flag = false;
            foreach (SlotStats current in from c in this.Slots where c.Matches(slot) select c) {
                current.TryAccumulate(slot);
                flag = true;
                break;
            }

            if (!flag && slot.AdGroup) {
                this.Slots.Add(new SlotStats(slot));
            }
            slot.FlushAd();
        }

        /// <summary>
        /// Layout: DataVersion, slot count, then per slot three ints, two position floats and five
        /// time/integral float pairs (60 bytes), followed by a CRC32 of all preceding bytes. Two
        /// slots give 8 + 120 + 4 = 132 bytes, or 176 Base64 characters.
        /// </summary>
        private string EncodeSlotData() {
            this.RemoveEmptySlots();
            List<byte> list = new List<byte>();
            // 12 covers the 8-byte header plus the 4-byte checksum.
            list.Capacity = 12 + this.Slots.Count * 60;
            int count = this.Slots.Count;
            list.AddRange(this.IntToBytes(DataVersion));
            list.AddRange(this.IntToBytes(count));
            Global.LogCategory(LogCat.DIGA, "saving " + count + " elements for profile '" + this.ProfileName + "'");
            foreach (SlotStats current in this.Slots) {
                list.AddRange(this.IntToBytes(current.SlotId));
                list.AddRange(this.IntToBytes(current.AdGroupId));
                list.AddRange(this.IntToBytes(current.BannerId));
                list.AddRange(this.FloatToBytes(current.Position.x));
                list.AddRange(this.FloatToBytes(current.Position.y));
                float num = 0f;
                float num2 = 0f;
                for (int i = 0; i < 5; i++) {
                    list.AddRange(this.FloatToBytes(current.Times[i]));
                    list.AddRange(this.FloatToBytes(current.Integrals[i]));
                    num += current.Times[i];
                    num2 += current.Integrals[i];
                }
                Global.LogCategoryMessage(LogCat.DIGA, string.Concat(new object[]{
                                    "slot ",
                                    current.SlotId,
                                    " group ",
                                    current.AdGroupId,
                                    " banner ",
                                    current.BannerId,
                                    " time ",
                                    num,
                                    " integral ",
                                    num2
                                }), null);
            }
            Crc32Calculator crc = new Crc32Calculator();
            // The checksum covers only the header and records, matching the length DecodeSlotData
            // passes when it checks.
            uint v = crc.Compute(list.ToArray());
            list.AddRange(this.IntToBytes((int)v));
            return System.Convert.ToBase64String(list.ToArray());
        }

        /// <summary>
        /// Joins each row's ToDataString with commas and wraps the UTF-8 text in Base64, which
        /// keeps the inner commas and semicolons out of the outer splits.
        /// </summary>
        private string EncodePlayerStats() {
            string text = string.Empty;
            for (int i = 0; i < this.PlayerStats.Count; i++) {
                PlayerStats2 stats = this.PlayerStats[i];
                text += stats.ToDataString();
                if (i < this.PlayerStats.Count - 1) {
                    text += ",";
                }
            }
            string result = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            return result;
        }

        /// <summary>
        /// Expects exactly five comma fields and checks the version in the last field before
        /// setting anything. It then decodes slots and stats; the &amp;&amp; chain skips the stats
        /// when the slot block fails.
        /// </summary>
        private bool InitFromCommandString(string command) {
            bool result = true;
            string[] array = command.Split(new char[] {
                ','
            });
            if (array.Length != 5) {
                Global.LogErrorCategory(LogCat.DIGA, "ProfileStats:InitFromCommandString: wrong element count", null);
                return false;
            }
            Global.LogCategoryMessage(LogCat.DIGA, "loading profile stats for profile '" + array[0] + "'", null);
            int num;
            if (!int.TryParse(array[4], out num)) {
                Global.LogErrorCategory(LogCat.DIGA, "ProfileStats:InitFromCommandString: could not parse player stats version '" + array[4] + "'", null);
                return false;
            }
            if (num != StatsVersion) {
                Global.LogErrorCategory(LogCat.DIGA, "ProfileStats:InitFromCommandString: player stats versions do not match", null);
                return false;
            }
            this.ProfileName = array[0];
            // Only the exact text "1" counts as registered.
            this.IsRegistered = (array[1] == "1");
            if (this.IsRegistered) {
                Global.LogCategoryMessage(LogCat.DIGA, "player is registered", null);
            }
            result = (result && this.DecodeSlotData(array[2]));
            result = (result && this.DecodePlayerStats(array[3]));
            return result;
        }

    }


    /// <summary>
    /// Parallel lists: Corners[i] is the 2D coordinate belonging to the 3D point Vertices[i], and
    /// every method here indexes both with the same i.
    /// </summary>
    public class AdPolygon {
        public List<Vector2> Corners = new List<Vector2>();
        public List<Vector3> Vertices = new List<Vector3>();

        /// <summary>
        /// Fits x, y and z as affine functions a + b*u + c*v of the corner coordinates by least
        /// squares. It then evaluates them at the four points of k, shifted by the integer cell of
        /// the mean corner. Needs at least three non-collinear corners for the normal matrix to be
        /// invertible.
        /// </summary>
        public List<Vector3> CalcWorldRect(Vector2[] k) {
            Global.AssertMessage(k.Length == 4, "VTPoly.CalcWorldRect(): AdRect does not have 4 corners.");
            Matrix design = new Matrix(0, 0);
            DoubleBuffer values = new DoubleBuffer(0);
            values.Resize(this.Vertices.Count);
            design.Resize(this.Vertices.Count, 3);
            DoubleBuffer row = new DoubleBuffer(0);
            row.Resize(3);
            DoubleBuffer coeffX = new DoubleBuffer(0);
            DoubleBuffer coeffY = new DoubleBuffer(0);
            DoubleBuffer coeffZ = new DoubleBuffer(0);
            coeffX.Resize(3);
            coeffY.Resize(3);
            coeffZ.Resize(3);
            for (int i = 0; i < this.Vertices.Count; i++) {
                // Each design row is [1, u, v], so the three coefficients per axis are offset, u
                // slope and v slope.
                row[0] = 1.0;
                row[1] = (double)this.Corners[i].x;
                row[2] = (double)this.Corners[i].y;
                design.SetRow(i, row);
            }
            Matrix transposed = design.Transpose();
            Matrix inverse = new Matrix(0, 0);
            (transposed * design).Invert(ref inverse);
            // (AᵀA)⁻¹Aᵀ is the least-squares solver: multiplying it by the vertices' x, y or z
            // values gives that axis's coefficients.
            Matrix solver = inverse * transposed;
            double d = 0.0;
            double d2 = 0.0;
            for (int i = 0; i < this.Vertices.Count; i++) {
                d += (double)this.Corners[i].x;
                d2 += (double)this.Corners[i].y;
            }
            d /= (double)this.Vertices.Count;
            d2 /= (double)this.Vertices.Count;
            // Truncates toward zero, then subtracts one for any negative mean: 1.7 gives 1 and
            // -0.4 gives -1.
            int num = (int)d;
            if (d < 0.0) {
                num--;
            }
            int num2 = (int)d2;
            if (d2 < 0.0) {
                num2--;
            }
            for (int i = 0; i < this.Vertices.Count; i++) {
                values[i] = (double)this.Vertices[i].x;
            }
            coeffX = solver * values;
            for (int i = 0; i < this.Vertices.Count; i++) {
                values[i] = (double)this.Vertices[i].y;
            }
            coeffY = solver * values;
            for (int i = 0; i < this.Vertices.Count; i++) {
                values[i] = (double)this.Vertices[i].z;
            }
            coeffZ = solver * values;
            List<Vector3> list = new List<Vector3>();
            for (int i = 0; i < 4; i++) {
                // The points in k are offsets within that cell: with a mean corner of (3.6, -0.2),
                // the point (0.5, 0.5) is evaluated at (3.5, -0.5).
                list.Add(new Vector3((float)(coeffX[0] + coeffX[1] * ((double)k[i].x + (double)num) + coeffX[2] * ((double)k[i].y + (double)num2)), (float)(coeffY[0] + coeffY[1] * ((double)k[i].x + (double)num) + coeffY[2] * ((double)k[i].y + (double)num2)), (float)(coeffZ[0] + coeffZ[1] * ((double)k[i].x + (double)num) + coeffZ[2] * ((double)k[i].y + (double)num2))));
            }
            return list;
        }

        /// <summary>
        /// Merges only when both centers fall in the same integer cell, rounded as in
        /// CalcWorldRect, and at least one vertex of k equals one of this polygon's in both 3D
        /// position and 2D corner. On success all of k's vertices and corners are appended, shared
        /// ones included, and k is not changed.
        /// </summary>
        public bool OverlapAndMerge(ref AdPolygon k) {
            Vector2 vector = this.GetCenter();
            Vector2 vector2 = k.GetCenter();
            int num = (int)vector.x;
            if (vector.x < 0f) {
                num--;
            }
            int num2 = (int)vector.y;
            if (vector.y < 0f) {
                num2--;
            }
            int num3 = (int)vector2.x;
            if (vector2.x < 0f) {
                num3--;
            }
            int num4 = (int)vector2.y;
            if (vector2.y < 0f) {
                num4--;
            }
            if (num != num3 || num2 != num4) {
                return false;
            }
            bool flag = false;
            for (int i = 0; i < this.Vertices.Count; i++) {
                for (int j = 0; j < k.Vertices.Count; j++) {
                    // One shared pair is enough, so both loops exit at the first match.
                    if (this.IsSameVertex(this.Vertices[i], k.Vertices[j], this.Corners[i], k.Corners[j])) {
                        flag = true;
                        break;
                    }
                }
                if (flag) {
                    break;
                }
            }
            if (!flag) {
                return false;
            }
            for (int k2 = 0; k2 < k.Vertices.Count; k2++) {
                this.Vertices.Add(new Vector3(k.Vertices[k2].x, k.Vertices[k2].y, k.Vertices[k2].z));
                this.Corners.Add(new Vector2(k.Corners[k2].x, k.Corners[k2].y));
            }
            return true;
        }

        /// <summary>
        /// Unity's == on Vector2 and Vector3 tests approximate equality, so points that differ only
        /// slightly count as the same.
        /// </summary>
        private bool IsSameVertex(Vector3 k, Vector3 l, Vector2 m, Vector2 n) {
            return k == l && m == n;
        }

        /// <summary>
        /// Mean of the corners, or the origin for an empty polygon.
        /// </summary>
        private Vector2 GetCenter() {
            if (this.Corners.Count == 0) {
                return new Vector2(0f, 0f);
            }
            Vector2 vector = this.Corners[0];
            for (int i = 1; i < this.Corners.Count; i++) {
                vector += this.Corners[i];
            }
            return vector / (float)this.Corners.Count;
        }

    }
    /// <summary>
    /// Abstract service contract whose only state is IsActive. The defaults of QueryIndex and
    /// QueryName are taken from the declaration of the caller's static type.
    /// </summary>
    public abstract class ProfileServiceBase : ServiceLocator {
        public bool IsActive;
        public abstract bool IsEnabled();
        public abstract void SetEnabled(bool p0);
        public abstract void Initialize(string p0);
        public abstract int QueryIndex(int p0, int p1 = 0, int p2 = -1);
        public abstract string QueryName(int p0, bool p1 = false);
        public abstract InventoryCounts GetScene();
        public abstract int Resolve(int p0, int p1, int p2);
        public abstract string GetLabel();
    }

}
