/*
 * Declares hardware devices, each a model name with a screen diagonal, readable from XML or
 * protobuf, and looks one up by model ignoring case.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

[XmlType("AppSectionDeviceHardware")]
[ProtoBuf.ProtoContract( Name = "7" )]
public class XmlAppSectionDeviceHardware : XmlSection
{
	[XmlArray]
	[ProtoBuf.ProtoMember( 1 )] public
	XmlHardwareDevice[] 	Devices;
		
	/// <summary>
	/// Get device declaration by name
	/// </summary>
	/// <param name="model"></param>
	/// <returns></returns>
	public XmlHardwareDevice GetDevice( string model ) {
		// A null model throws here, and a model that is not listed makes FirstOrDefault return
		// null.
		model = model.ToLower();
		return Devices.Where( (k) => k.Model.ToLower().Equals(model)).FirstOrDefault();
	}
}

[ProtoBuf.ProtoContract]
[XmlType("Device")]
public class XmlHardwareDevice
{
	[XmlAttribute]
	[ProtoBuf.ProtoMember( 1 )] public
	float 	Diagonal;
	
	[XmlAttribute]
	[ProtoBuf.ProtoMember( 2 )] public
	string  Model;
}
