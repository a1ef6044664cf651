using System;

/// <summary>
/// Marks a class that stands in the configuration and profile XML in place of its base class
/// (written with xsi:type); XmlTools hands every such class to the serializer.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class XmlDynamicTypeAttribute : Attribute
{
}
