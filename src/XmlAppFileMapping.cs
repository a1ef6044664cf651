/*
 * Describes one file mapping: source, target and reference strings, the build targets it applies
 * to, a preprocessing stage and a handling type. Scalar fields serialize as XML attributes, and
 * the platforms serialize as a list of Platform items.
 */
using System;
using System.Xml.Serialization;

using ProtoBuf;

using Configuration;

[ProtoContract, XmlType("FileMapping")]
public class XmlAppFileMapping
{
    [ProtoMember(1), XmlArray, XmlArrayItem("Platform")]
    public MagicBuildTarget[] Platforms;

    [ProtoMember(2),XmlAttribute]
    public string Reference;

    [ProtoMember(3), XmlAttribute]
    public string Source;

    [ProtoMember(4),XmlAttribute]
    public PreprocessingStage Stage;

    [ProtoMember(5),XmlAttribute]
    public string Target;

    [ProtoMember(6),XmlAttribute]
    public FileMappingType Type;

    public enum FileMappingType {
        COPY_AND_CLEAN,
        OVERWRITE_EXISTING,
        PATCH,
        RAWFILE_COPY_AND_CLEAN,
    }
}
