/*
 * Declares user settings that persist through both XmlSerializer and protobuf-net, plus a
 * container for server-sent track activation data. XmlUserConfig holds the settings; its
 * TrackActivation property falls back to the catalog edition's container when none was stored. The
 * container keeps encoded text in Encoded and decodes it lazily with an RsaCipher built from two
 * fixed numbers, caching the XmlTrackActivator result. UpdateXml replaces the encoded text only
 * when the new text decodes, then saves the user config section.
 */
#pragma warning disable 1591

using System;
using App.Flow;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;

namespace Magic.Game.Common.User
{
    /// <summary>
    /// XML names and protobuf tag numbers form the saved format, so changing either means
    /// previously saved values are no longer read back.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("SgPair")]
    [ProtoBuf.ProtoContractAttribute()]
    public class SoundGroupPair
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(1)]
        public string Id;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(2)]
        public float Value;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute("UiHints")]
    [ProtoBuf.ProtoContractAttribute()]
    public class UiHintPair
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(1)]
        public int Level;
        
        /// <summary>
        /// Tag 3 while SeenHints below uses tag 2; tags need not follow field order but must stay
        /// unique within the class.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(3)]
        public string State;

        /// <summary>
        /// Without an attribute marker, XmlSerializer writes this list as child elements.
        /// </summary>
        [ProtoBuf.ProtoMemberAttribute(2)]
        public System.Collections.Generic.List<string> SeenHints = new System.Collections.Generic.List<string>();
    }

    [ProtoBuf.ProtoContractAttribute()]
    public class XmlTrackActivatorContainer
    {
        /// <summary>
        /// Both numbers feed the RsaCipher in Decode and are parsed from base-10 strings for every
        /// container instance.
        /// </summary>
        private Configuration.BigNumber key_expo = new Configuration.BigNumber("65537", 10);
        private Configuration.BigNumber key_modu = new Configuration.BigNumber("111451145325065176002167808619958113478270398562863291395920450393914062574861989214661207993183798943401465389840296442395537813159957979188572133245650050730762175485197631830982696584111579142997164026637509674865526477750495976447411698423184561415746996458839837414178223829626770687448218290967783866283", 10);
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(1)]
        public String Encoded;
        /// <summary>
        /// Cache of the decoded result; it is not serialized, so a loaded container decodes again
        /// on first use.
        /// </summary>
        private XmlTrackActivator xml;
        /// <summary>
        /// Decode reads the local file only when both this and the TestMode runtime flag are set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public static bool UseLocalXml = false;
        
        public bool HasXml
        {
            get
            {
                return (xml != null);
            }
        }

        /// <summary>
        /// A failed decode returns null and leaves the cache empty, so every later call tries
        /// again.
        /// </summary>
        public XmlTrackActivator GetDecoded()
        {
            if (xml == null) {
                xml = Decode();
            }

            return xml;
        }

        /// <summary>
        /// Identical text is not decoded again and returns false; a failed decode clears the cached
        /// result but keeps Encoded, so GetDecoded decodes the old text next time.
        /// </summary>
        public bool UpdateXml(String encodedNew)
        {
            if (this.Encoded != encodedNew) {
                Global.LogCategory(LogCat.TRACK_ACTIVATION, "received new trackActivation from server, decoding");
                this.xml = this.Decode(encodedNew);
                if (this.xml != null) {
                    this.Encoded = encodedNew;
                    // Saved only after a successful decode, so an undecodable payload never
                    // replaces the stored text.
                    ServiceLocator.Get<UserConfigSection>().Save();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no argument, or an empty one, decodes the stored Encoded text instead.
        /// </summary>
        private XmlTrackActivator Decode(String encoded = null)
        {
            if (Global.IsRuntimeFlagEnabled(AdConfig.TestMode) && UseLocalXml)
                return XmlTools.LoadXml<XmlTrackActivator>("Assets/Resources/activetracks.xml", true);

            if (string.IsNullOrEmpty(encoded))
                encoded = Encoded;
            
            RsaCipher rsa = new RsaCipher(key_expo, key_modu, false);
            String decodedResult = "";
            // The payload is a comma-separated list of Base64 blocks; each block is deciphered on
            // its own and the texts are joined in order, so "A,B" yields text(A) followed by
            // text(B).
            String[] encodedStrings = encoded.Split(new char[] { ',' });
            foreach (String encodedString in encodedStrings)
            {
                byte[] encodedBytes = null;
                try {
                // Any invalid Base64 block aborts the whole decode with null.
                encodedBytes = System.Convert.FromBase64String(encodedString);
                } catch (Exception) { Global.LogErrorMessage("decode error 1", null); return null; }
                // Each block must be exactly the cipher's input size; shorter or longer blocks
                // fail.
                if (encodedBytes == null || encodedBytes.Length != (rsa.GetInputSize())) {
                    Global.LogErrorMessage("decode error 2", null);
                    return null;
                }

                // One byte beyond the output size; the copy loop below never reads this last byte.
                int DataLen = rsa.GetOutputSize() + 1;
                byte[] Data = new byte[DataLen];
                rsa.ProcessBlock(encodedBytes, 0, Data, 0);
                
                byte[] compressedBytes = null; // == NULL means ignore data until idx => first byte found is the first valid byte (padding)
                int cbytesIdx = 0;
                for (int cidx = 0; cidx < Data.Length - 1; ++cidx) // exclude last pad byte
                {
                    // Bytes up to and including the first zero byte are dropped, and the text
                    // starts right after it; a later zero allocates a new, shorter buffer while
                    // cbytesIdx keeps counting, which can end in decode error 3.
                    if (cidx > 0 && Data[cidx - 1] == (byte)0) {
                        compressedBytes = new byte[Data.Length - 1 - cidx];
                    }
                    // finally copy remaining bytes
                    if (compressedBytes != null) {
                        if (cbytesIdx >= compressedBytes.Length || cidx >= Data.Length) {
                            Global.LogErrorMessage("decode error 3", null);
                            return null;
                        }
                        compressedBytes[cbytesIdx++] = Data[cidx];
                    }
                }

                // A block with no zero byte leaves compressedBytes null, and GetString then
                // throws.
                String resUncompressed = System.Text.Encoding.UTF8.GetString(compressedBytes);

                decodedResult = decodedResult + resUncompressed;
            }

            // The joined text of all blocks must form one XmlTrackActivator document.
            return (XmlTrackActivator)XmlTools.LoadXmlFromString(decodedResult, null, true, null);
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute("UserConfig")]
    [ProtoBuf.ProtoContractAttribute()]
    public class XmlUserConfig : XmlSection
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(1)]
        public bool Fullscreen;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(2)]
        public GameMode GameMode = Magic.Game.Common.User.GameMode.DEFAULT;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(3)]
        public string Language;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(5)]
        public int RaceType;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(6)]
        public int ResX;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(7)]
        public int ResY;
        
        /// <summary>
        /// Written as an element, not an attribute, in XML; stays null until TrackActivation fills
        /// it.
        /// </summary>
        [ProtoBuf.ProtoMemberAttribute(8)]
        public XmlTrackActivatorContainer ServerTrackActivation;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(9)]
        public bool ShowSocialLogin = true;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(10)]
        public int TournamentId;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(11)]
        public string TrackName;

        [ProtoBuf.ProtoMemberAttribute(12)]
        public System.Collections.Generic.List<UiHintPair> UiHints = new System.Collections.Generic.List<UiHintPair>();

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(13)]
        public int Weather;

        /// <summary>
        /// Tag 4 sits here though it is declared after tag 13; only the number matters to protobuf,
        /// not the position in the class.
        /// </summary>
        [ProtoBuf.ProtoMemberAttribute(4)]
        public System.Collections.Generic.List<string> ProfileStats = new System.Collections.Generic.List<string>();

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(14)]
        public bool ShopServerRegistered;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(15)]
        public bool PushMessagesEnabled = true;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(16)]
        public bool PushMessageTokenValid;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [ProtoBuf.ProtoMemberAttribute(17)]
        public string PushMessageToken = string.Empty;

        /// <summary>
        /// Has no ProtoMember, so protobuf-net leaves it out and it persists only through XML.
        /// </summary>
        public System.Collections.Generic.List<SoundGroupPair> SoundVolumes = new System.Collections.Generic.List<SoundGroupPair>();

        /// <summary>
        /// On first read with nothing stored, adopts the edition's own container object; later
        /// UpdateXml calls then change that shared object, and from then on it is serialized with
        /// the user config.
        /// </summary>
        public XmlTrackActivatorContainer TrackActivation
        {
            get
            {
                if (ServerTrackActivation == null)
                {
                    ServerTrackActivation = ServiceLocator.Get<TrackCatalog>().Edition.TrackActivation;
                }

                return ServerTrackActivation;
            }
        }
    }
}
