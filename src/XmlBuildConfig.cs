using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// A named set of build settings, shared by the project or kept by one user.
/// </summary>
[XmlType("BuildConfig"), ProtoContract]
public class XmlBuildConfig
{
    [ProtoMember(1), XmlAttribute]
    public string Name;

    [ProtoMember(2)]
    public XmlBuildConfigSettings Settings = new XmlBuildConfigSettings();
}
