/*
 * Builds the client-server commands for duel rankings, friend duels, invitation counts, duel
 * submission, inventory sync and device registration. Each command passes a command name to the
 * ClientCommand base and adds its request parameters in the constructor. Its ProcessResponse reads
 * the reply into public fields that the caller reads afterward. Ranking and duel-list replies are
 * handed to ListReader, and each item is a comma-separated record split by a ParseRecord method.
 * DuelRankingEntry converts ranking records into the shared GetRankingCommand.RankingEntry shape.
 * FriendDuelResult and DuelPlayer are protobuf contracts whose Resolve step turns raw RankInfo and
 * ItemCode strings into structured values.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using ProtoBuf;
using App.Globals;
using App.Requests;
using Client.Network;
using Configuration;
using LightmapTransfer;
namespace App.Commands {
    public class GetDuelRankingRequest : ClientCommand {
        /// <summary>
        /// Filled from response values 0 and 1. Both lists are cleared only when the reply holds at
        /// least one value, so an error or empty reply leaves the previous contents in place.
        /// </summary>
        public List<GetRankingCommand.RankingEntry> FirstRankings = new List<GetRankingCommand.RankingEntry>();
        public List<GetRankingCommand.RankingEntry> SecondRankings = new List<GetRankingCommand.RankingEntry>();
        /// <summary>
        /// Sent as its integer value: Default is 0, Friends is 1 and Global is 2.
        /// </summary>
        public enum RankingType {
            Default,
            Friends,
            Global,
        }

        public GetDuelRankingRequest (ServiceLocator owner, int maxQuantity, GetDuelRankingRequest.RankingType rankingType = GetDuelRankingRequest.RankingType.Default) : base(owner, "getduelranking") {
            this.AddParameter ("maxquantity", maxQuantity);
            this.AddParameter ("rankingtype", (int)(rankingType));
        }

        /// <summary>
        /// Returns true only when there is no error and at least one response value. Both lists are
        /// then rebuilt from scratch, each item going through DuelRankingEntry and ToRankingItem.
        /// </summary>
        public override bool ProcessResponse () {
            if (!this.HasError()) {
                int k = this.GetResponseCount();
                if (k > 0) {
                    FirstRankings.Clear();
                    SecondRankings.Clear();
                    string l;
                    this.GetResponseValue (0, out l);
                    string m;
                    this.GetResponseValue (1, out m);
                    // Each raw value is wrapped in parentheses before it is handed to ListReader,
                    // which then walks its items with MoveNext and ReadString.
                    l = "(" + l + ")";
                    m = "(" + m + ")";
                    ListReader n = new ListReader (ref l);
                    while (n.MoveNext()) {
                        string o = n.ReadString();
                        DuelRankingEntry t =new DuelRankingEntry (o);
                        GetRankingCommand.RankingEntry p = t.ToRankingItem();
                        FirstRankings.Add(p);
                    }
                    n = new ListReader (ref m);
                    while (n.MoveNext()) {
                        string q = n.ReadString();
                        DuelRankingEntry s =new DuelRankingEntry (q);
                        GetRankingCommand.RankingEntry r = s.ToRankingItem();
                        SecondRankings.Add(r);
                    }
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Holds one ranking record whose comma-separated fields are, in order: rank, player id,
    /// country, level, avatar url, base64 display name, score and points.
    /// </summary>
    public class DuelRankingEntry {
        public int Level;
        public string Country;
        public int Points;
        public string PlayerId;
        public int Rank;
        public float Score;
        public string DisplayName;
        public string AvatarUrl;

        public DuelRankingEntry () {
        }

        public DuelRankingEntry (string record) {
            this.ParseRecord(record);
        }

        /// <summary>
        /// Strips the outer parentheses, splits on commas and assigns the fields by position. For
        /// example, "(3,p1,DE,12,url,&lt;base64&gt;,41.5,900)" gives Rank 3, PlayerId p1, Country
        /// DE, Level 12 and Score 41.5. It gives Points 900, and DisplayName is the UTF-8 text of
        /// the decoded sixth field. An empty rank, score or points field yields -1. Level has no
        /// such fallback, and parse failures throw from Convert, because the method itself only
        /// ever returns true.
        /// </summary>
        public bool ParseRecord (string record) {
            if (record[0] == '(' && record.Length >= 2) {
                // Removes the first and the last character, so the record is expected to end with
                // the closing parenthesis.
                record = record.Substring (1, record.Length - 2);
            }
            string[] l = record.Split (new char[] { ',' });
            Rank = -1;
            if (!String.IsNullOrEmpty (l[0])) {
                Rank = Convert.ToInt32 (l[0]);
            }
            PlayerId = l[1];
            Country = l[2];
            Level = Convert.ToInt32 (l[3]);
            AvatarUrl = l[4];
            Byte[] m = Convert.FromBase64String (l[5]);
            DisplayName = Encoding.UTF8.GetString (m);
            Score = -1;
            if (!String.IsNullOrEmpty (l[6])) {
                // Invariant culture makes "41.5" parse the same whatever the device locale's
                // decimal separator is.
                Score = (float)Convert.ToDouble (l[6], System.Globalization.CultureInfo.InvariantCulture);
            }
            Points = -1;
            if (!String.IsNullOrEmpty (l[7])) {
                Points = Convert.ToInt32 (l[7]);
            }
            return true;
        }

        /// <summary>
        /// Maps the fields onto differently named slots: PlayerId goes to Name, Rank to Id, Score
        /// to Time, AvatarUrl to Vehicle and DisplayName to Message. Code reading the resulting
        /// entries must use those slots.
        /// </summary>
        public GetRankingCommand.RankingEntry ToRankingItem() {
            GetRankingCommand.RankingEntry k =new GetRankingCommand.RankingEntry();
            k.Name = PlayerId;
            k.Level = Level;
            k.Country = Country;
            k.Id = Rank;
            k.Time = Score;
            k.Vehicle = AvatarUrl;
            k.Message = DisplayName;
            k.Points = Points;
            return k;
        }
    }
    /// <summary>
    /// Protobuf contract pairing the two players of a friend duel at tags 1 and 2. Resolve forwards
    /// to each player that is not null.
    /// </summary>
    [ProtoContract]
    public class FriendDuelResult {
        [ProtoMember(1)]
        public DuelPlayer Challenger;
        [ProtoMember(2)]
        public DuelPlayer Opponent;

        public FriendDuelResult () {
        }

        public void Resolve() {
            if (Challenger != null) {
                Challenger.Resolve();
            }
            if (Opponent != null) {
                Opponent.Resolve();
            }
        }
    }
    /// <summary>
    /// Id, Name, ItemCode and RankInfo are serialized, both as protobuf members 1 to 4 and as XML
    /// attributes. RankEntry, Item and resolved are derived by Resolve and carry no ProtoMember, so
    /// they are left out of both formats.
    /// </summary>
    [ProtoContract]
    public class DuelPlayer {
        [ProtoMember(1), XmlAttribute]
        public string Id;
        [ProtoMember(2), XmlAttribute]
        public string Name;
        [ProtoMember(3), XmlAttribute]
        public string ItemCode;
        [ProtoMember(4), XmlAttribute]
        public string RankInfo;
        [XmlIgnore]
        public KeyValuePair<string, int> RankEntry;
        [XmlIgnore]
        public GetRankingCommand.RankingEntry Item;
        /// <summary>
        /// Set only once RankInfo has been parsed, so later Resolve calls return at once. While
        /// RankInfo is empty, every call tries again.
        /// </summary>
        [XmlIgnore]
        private bool resolved;

        /// <summary>
        /// All fields are still null here, so this Resolve call parses nothing. Code that fills the
        /// fields afterwards must call Resolve itself, as GetFriendDuelRequest does.
        /// </summary>
        public DuelPlayer () {
            this.Resolve();
        }

        public void Resolve() {
            if (resolved) {
                return;
            }
            // RankInfo is read as a string followed by an int, which become the key and the value
            // of RankEntry.
            if (!String.IsNullOrEmpty (RankInfo)) {
                ListReader k = new ListReader (ref RankInfo);
                string l = k.ReadString();
                int m = k.ReadInt();
                RankEntry = new KeyValuePair<string, int> (l, m);
                resolved = true;
            }
            if (!String.IsNullOrEmpty (ItemCode)) {
                Item = AcceptFriendDuelRequest.ParseRankingItem(ItemCode);
                // Uses RankEntry.Value, which is 0 when RankInfo was empty and RankEntry kept its
                // default.
                Item.Score = RankEntry.Value;
            }
        }
    }
    public class GetFriendDuelRequest : ClientCommand {
        public int FriendDuelId;
        public FriendDuelResult Result;

        public GetFriendDuelRequest (ServiceLocator owner, int friendDuelId) : base(owner, "getfriendduel") {
            FriendDuelId = friendDuelId;
            this.AddParameter ("friendduelid", friendDuelId);
        }

        /// <summary>
        /// Reply keys "0" to "5" hold the challenger's id, name and rank info and then the
        /// opponent's. Keys "6" and "7" hold the challenger and opponent item codes. Resolve must
        /// run after all fields are filled, because the DuelPlayer constructor resolved empty
        /// fields.
        /// </summary>
        public override bool ProcessResponse () {
            if (!this.HasError()) {
                Result = new FriendDuelResult ();
                Result.Challenger = new DuelPlayer ();
                Result.Opponent = new DuelPlayer ();
                this.TryGetResponse ("0", out Result.Challenger.Id);
                this.TryGetResponse ("1", out Result.Challenger.Name);
                this.TryGetResponse ("2", out Result.Challenger.RankInfo);
                this.TryGetResponse ("3", out Result.Opponent.Id);
                this.TryGetResponse ("4", out Result.Opponent.Name);
                this.TryGetResponse ("5", out Result.Opponent.RankInfo);
                this.TryGetResponse ("6", out Result.Challenger.ItemCode);
                this.TryGetResponse ("7", out Result.Opponent.ItemCode);
                Result.Resolve();
                return true;
            }
            return false;
        }
    }
    public class GetFriendDuelStatsRequest : ClientCommand {
        public string OpponentId;
        public GetFriendDuelStatsRequest.DuelStats Stats;

        public GetFriendDuelStatsRequest (ServiceLocator owner, string opponentId) : base(owner, "getfriendduelstats") {
            OpponentId = opponentId;
            this.AddParameter ("player2", opponentId);
        }

        public override bool ProcessResponse () {
            // Created before the error check, so Stats is never null after this call. On failure
            // it holds zero wins and losses and null items.
            Stats = new GetFriendDuelStatsRequest.DuelStats ();
            if (!this.HasError()) {
                // Key "0" holds wins, "1" losses, "2" the player's item code and "3" the
                // opponent's. All item codes are parsed by
                // AcceptFriendDuelRequest.ParseRankingItem.
                this.TryGetResponse ("0", out Stats.Wins);
                this.TryGetResponse ("1", out Stats.Losses);
                string k;
                this.TryGetResponse ("2", out k);
                Stats.PlayerItem = AcceptFriendDuelRequest.ParseRankingItem(k);
                this.TryGetResponse ("3", out k);
                Stats.OpponentItem = AcceptFriendDuelRequest.ParseRankingItem(k);
                return true;
            }
            return false;
        }

        public class DuelStats {
            public int Losses;
            public int Wins;
            public GetRankingCommand.RankingEntry OpponentItem;
            public GetRankingCommand.RankingEntry PlayerItem;

            public DuelStats () {
            }
        }
    }
    public class GetFriendDuelsRequest : ClientCommand {
        public List<GetFriendDuelsRequest.FriendDuel> Duels;

        public GetFriendDuelsRequest (ServiceLocator owner) : base(owner, "getfriendduels") {
        }

        /// <summary>
        /// Duels is replaced on every call, so it is empty after an error. A reply with no values
        /// returns true with an empty list. If a record is rejected, the method returns false and
        /// keeps the records added so far.
        /// </summary>
        public override bool ProcessResponse () {
            Duels = new List<GetFriendDuelsRequest.FriendDuel> ();
            if (!this.HasError()) {
                int k = this.GetResponseCount();
                if (k > 0) {
                    Duels.Clear();
                    string l;
                    this.GetResponseValue (0, out l);
                    ListReader m = new ListReader (ref l);
                    while (m.MoveNext()) {
                        string n = m.ReadString();
                        GetFriendDuelsRequest.FriendDuel o =new GetFriendDuelsRequest.FriendDuel();
                        bool p = o.ParseRecord(n);
                        if (!p) {
                            return false;
                        }
                        Duels.Add(o);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Id, Rank, Opponent, Level, IsWinner, Wins and Losses are inherited from DuelBase. This
        /// class adds the opponent's name and avatar and the timestamp text.
        /// </summary>
        public class FriendDuel : DuelBase {
            public string OpponentAvatar;
            public string OpponentName;
            public string Timestamp;

            public FriendDuel () {
            }

            public int GetWins() {
                return Wins;
            }

            public int GetLosses() {
                return Losses;
            }

            /// <summary>
            /// Expects ten comma-separated fields: id, opponent name, opponent avatar, rank,
            /// opponent, level, winner flag, timestamp, wins and losses. For example,
            /// "(7,n,a,2,55,9,1,ts,4,3)" gives Id 7, Rank 2, Opponent 55, Level 9, IsWinner true,
            /// Wins 4 and Losses 3.
            /// </summary>
            public bool ParseRecord (string record) {
                if (record[0] == '(' && record.Length >= 2) {
                    record = record.Substring (1, record.Length - 2);
                }
                string[] l = record.Split (new char[] { ',' });
                Id = Convert.ToInt32 (l[0]);
                OpponentName = l[1];
                OpponentAvatar = l[2];
                Rank = Convert.ToInt32 (l[3]);
                Opponent = Convert.ToInt32 (l[4]);
                Level = Convert.ToInt32 (l[5]);
                // True only when the flag is exactly 1; 0, 2 or -1 all give false.
                IsWinner = ((Convert.ToInt32 (l[6]) != 1) ? 0 : 1) != 0;
                Timestamp = l[7];
                Wins = Convert.ToInt32 (l[8]);
                Losses = Convert.ToInt32 (l[9]);
                return true;
            }
        }
    }
    public class GetNumInvitationsRequest : ClientCommand {
        public int Count;

        public GetNumInvitationsRequest (ServiceLocator owner) : base(owner, "getnuminvitations") {
        }

        public override bool ProcessResponse () {
            if (!this.HasError()) {
                // Count keeps its previous value when the reply has an error.
                this.TryGetResponse ("0", out Count);
                return true;
            }
            return false;
        }
    }
    public class SendDuelRequest : ClientCommand {
        public bool Succeeded;

        public SendDuelRequest (ServiceLocator owner, int poolId, int credit, string gameStream, string result) : base(owner, "sendduel") {
            this.AddParameter ("poolid", poolId);
            this.AddParameter ("credit", credit);
            this.AddParameter ("gamestream", gameStream);
            this.AddParameter ("result", result);
        }

        public override bool ProcessResponse () {
            if (!this.HasError()) {
                int k;
                this.TryGetResponse ("0", out k);
                // True only when key "0" reads 1; any other number counts as not succeeded.
                Succeeded = k == 1;
                return true;
            }
            return false;
        }
    }
    public class SendFriendDuelRequest : ClientCommand {
        public SendFriendDuelRequest.FriendDuelResponse Response;

        public SendFriendDuelRequest (ServiceLocator owner, int friendDuelId, int credit, string gameStream, string result, bool surrender) : base(owner, "sendfriendduel") {
            this.AddParameter ("friendduelid", friendDuelId);
            this.AddParameter ("credit", credit);
            this.AddParameter ("gamestream", gameStream);
            this.AddParameter ("result", result);
            // The flag is sent as the text "1" or "0".
            this.AddParameter ("surrender", (!surrender) ? "0" : "1");
        }

        public override bool ProcessResponse () {
            // Reset first, then filled only when the reply has more than one value. A reply
            // without error but with zero or one value returns true with Response still null, so
            // callers must check it.
            Response = null;
            if (!this.HasError()) {
                int k = this.GetResponseCount();
                if (k > 1) {
                    Response = new SendFriendDuelRequest.FriendDuelResponse ();
                    this.TryGetResponse ("0", out Response.Id);
                    this.TryGetResponse ("1", out Response.Message);
                    this.TryGetResponse ("2", out Response.Code);
                    int l;
                    this.TryGetResponse ("3", out l);
                    // Key "3" is a flag: only 1 marks the duel as finished.
                    Response.Finished = l == 1;
                }
                return true;
            }
            return false;
        }

        public class FriendDuelResponse {
            public int Id;
            public string Message;
            public int Code;
            public bool Finished;

            public FriendDuelResponse () {
            }
        }
    }
    public class GetInventoryRequest : ClientCommand {
        public string Inventory;
        public string Signature;

        /// <summary>
        /// Sends the edition together with the device hash and installation id, the same identity
        /// fields that SetInventoryRequest and VirtualPurchaseRequest send.
        /// </summary>
        public GetInventoryRequest (ServiceLocator k, string l) : base(k, "getinventory") {
            this.AddParameter ("edition", l);
            this.AddParameter ("devicehash", Global.DialogState.GetDeviceId());
            this.AddParameter ("installationid", Global.InstallationId);
        }

        public override bool ProcessResponse () {
            if (this.HasError()) {
                return false;
            }
            int k = this.GetResponseCount();
            // The inventory text and its signature arrive together. A reply with fewer than two
            // values fails without touching either field.
            if (k < 2) {
                return false;
            }
            this.GetResponseValue (0, out Inventory);
            this.GetResponseValue (1, out Signature);
            return true;
        }
    }
    public class RegisterInstallationDeviceRequest : ClientCommand {
        public RegisterInstallationDeviceRequest (ServiceLocator owner, string clientEdition, string language, string token = null) : base(owner, "registerinstallationdevice") {
            this.AddParameter ("installationid", Global.InstallationId);
            this.AddParameter ("devicehash", Global.DialogState.GetDeviceId());
            this.AddParameter ("devicedetails", Global.DialogState.GetDeviceInfo());
            this.AddParameter ("clientedition", clientEdition);
            this.AddParameter ("language", language);
            // Without a token the server is told "tokenvalid" 0 and type NONE. With a token the
            // type follows the running platform: GCM on Android, APNS on iPhone and NONE
            // elsewhere, even though the token is still sent with "tokenvalid" 1.
            if (String.IsNullOrEmpty (token)) {
                this.AddParameter ("tokenvalid", "0");
                this.AddParameter ("type", "NONE");
            } else {
                this.AddParameter ("token", token);
                this.AddParameter ("tokenvalid", "1");
                switch (Application.platform) {
                    case RuntimePlatform.Android:
                        this.AddParameter ("type", "GCM");
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        this.AddParameter ("type", "APNS");
                        break;
                    default:
                        this.AddParameter ("type", "NONE");
                        break;
                }
            }
        }

        public override bool ProcessResponse () {
            // No reply values are read; success means only that no error was reported.
            return !this.HasError();
        }
    }
    public class SetInventoryRequest : ClientCommand {
        public SetInventoryRequest (ServiceLocator k, string l, string m, bool n) : base(k, "setinventory") {
            this.AddParameter ("devicehash", Global.DialogState.GetDeviceId());
            this.AddParameter ("installationid", Global.InstallationId);
            this.AddParameter ("edition", l);
            this.AddParameter ("inventory", m);
            this.AddParameter ("ismodification", n);
        }

        public override bool ProcessResponse () {
            return this.HasError();
        }
    }
    public class VirtualPurchaseRequest : ClientCommand {
        /// <summary>
        /// Copies the transaction fields into the request: ItemId as item, Quantity, Source as
        /// sourceitem, Amount as sourcequantity and TimestampMs as timestamp.
        /// </summary>
        public VirtualPurchaseRequest (ServiceLocator k, string l, Geometry.Inventory.TransactionRecord m) : base(k, "virtualpurchase") {
            this.AddParameter ("edition", l);
            this.AddParameter ("devicehash", Global.DialogState.GetDeviceId());
            this.AddParameter ("installationid", Global.InstallationId);
            this.AddParameter ("item", m.ItemId);
            this.AddParameter ("quantity", m.Quantity);
            this.AddParameter ("sourceitem", m.Source);
            this.AddParameter ("sourcequantity", m.Amount);
            this.AddParameter ("timestamp", m.TimestampMs);
        }

        public override bool ProcessResponse () {
            return this.HasError();
        }
    }
}
