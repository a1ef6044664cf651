/*
 * Stores a player's account, social-network and location fields. Location is not stored directly:
 * RawLocation is serialized, and the Location getter checks it against the catalog's locations. An
 * unknown id is replaced and OnlineSaved is cleared so the change is saved online again.
 */
namespace Magic.Game.Common.Profile {
	using ProtoBuf;
	using System.Xml.Serialization;
	using System.Linq;
    using System;
    using Magic.Game.Common;
    using Geometry;
    using LightmapTransfer;


	[XmlType("Player"), ProtoContract]
	public class XmlPlayer {
		public const int DEFAULT_LOCATION = 1;
		
		[XmlAttribute, ProtoMember(2)] public string Nickname = null;
		[XmlAttribute, ProtoMember(4)] public string Password = null;
		[XmlAttribute, ProtoMember(3)] public bool OnlineSaved = false;
		
		[XmlAttribute, ProtoMember(5)] public string SocialId = null;
		[XmlAttribute, ProtoMember(7)] public int SocialNetworkType = -1;
		[XmlAttribute, ProtoMember(6)] public string SocialName = null;
		
		/// <summary>
		/// This is the stored value; the default of -1 matches no location, so the first read of
		/// Location replaces it.
		/// </summary>
		[XmlElement("Location"), ProtoMember(1, IsRequired = true)] public int RawLocation = -1;

		[XmlIgnore] public int Location {
			get
			{
				XmlAppLocation[] locations = ServiceLocator.Get<TrackCatalog>().Edition.Locations;
				if (locations.Length > 0)
				{
                    // A stored id that exists in the catalog is returned unchanged, without side
                    // effects.
                    if (locations.Any(new Func<XmlAppLocation, bool>(this.IsCurrentLocation)))
                    {
						return this.RawLocation;
					}
					var random = new System.Random();
					// Rounding a value in [0, n-1) picks an index in 0..n-1 with the end indexes
					// half as likely. For example, with 3 locations the chances are 1/4, 1/2 and
					// 1/4.
					var index = (int)UnityEngine.Mathf.Round((float)random.NextDouble() * (locations.Length - 1));
					this.RawLocation = locations[index].Id;
                    OnlineSaved = false;

				} else {
                    // With no catalog locations, everything falls back to location 1. OnlineSaved
                    // is cleared only when that actually changes the value.
                    if (this.RawLocation != DEFAULT_LOCATION)
                    {
						OnlineSaved = false;
					}
					this.RawLocation = DEFAULT_LOCATION;
				}
				return this.RawLocation;
			}
			set
			{
				this.RawLocation = value;
			}
		}

        private bool IsCurrentLocation(XmlAppLocation l)
        {
            return (l.Id == RawLocation);
        }
    }
}
