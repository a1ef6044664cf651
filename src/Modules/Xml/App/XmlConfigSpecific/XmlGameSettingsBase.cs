/*
 * Game settings block with a package id and an edition list; a default edition exists only when
 * exactly one edition is listed.
 */
using ProtoBuf;

using System.Xml.Serialization;

[ProtoContract]
public class XmlGameSettingsBase
{
    [ProtoMember(1), XmlArray, XmlArrayItem("Edition")]
    public string[] Editions;

    [ProtoMember(2), XmlAttribute]
    public string PackageId;

    public string GetDefaultEdition()
    {
        return this.Editions != null && this.Editions.Length == 1
            ? this.Editions[0]
            : null;
    }
}
