/*
 * Picks a quality setting either by device model, ignoring case, or by scanning spec rules against
 * CPU name, CPU frequency and screen pixel count; both lookups return null when nothing matches.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

[XmlType("AppSectionDeviceQuality")]
[ProtoBuf.ProtoContract( Name = "8" )]
public class XmlAppSectionDeviceQuality : XmlSection
{
		[XmlArray]
		[ProtoBuf.ProtoMember( 1 )] public
		XmlAppQualityByDevice[] Devices;
		
		[XmlArray]
		[ProtoBuf.ProtoMember( 2 )] public
		XmlAppQualityBySpecs[] Specs;
		
		public XmlAppQuality GetQualityByDevice( string model )
		{
			model = model.ToLower();
			return Devices.Where( (k) => k.Model.ToLower().Equals(model)).Select( (k) => k.Quality ).FirstOrDefault();
		}
		
		public XmlAppQuality GetQualityBySpecs( string cpu, int cpufreq, int width, int height )
		{
			// Resolution is compared by area only, so a 1280x720 spec (921600 pixels) qualifies
			// for a 1920x1080 screen (2073600) whatever the aspect ratio.
			int pixels = width*height;
			XmlAppQuality quality = null;
			// Each match breaks out while quality is still null, so the first qualifying spec in
			// array order is returned.
			for ( int i = 0; i < Specs.Length; i++ ) {
				XmlAppQualityBySpecs s = Specs[i];
				int specs_pixels = s.Width*s.Height;
				
				// CPU + resolution match
				if ( !string.IsNullOrEmpty(s.Cpu) && s.Cpu.Equals(cpu) && specs_pixels <= pixels ) {
					if ( quality == null || s.Quality.Level < quality.Level ) {
						quality = s.Quality; break;
					}
				}
				// CPU frequency match
				else if ( s.CpuFreq > 0 && cpufreq > 0 && s.CpuFreq < cpufreq ) {
					if ( quality == null || s.Quality.Level > quality.Level ) {
						quality = s.Quality; break;
					}
				}
			}
			return quality;
		}
}

[XmlType("Device")]
[ProtoBuf.ProtoContract]
public class XmlAppQualityByDevice
{		
		[XmlAttribute]
		[ProtoBuf.ProtoMember( 1 )] public
		string  Model;
		
		[ProtoBuf.ProtoMember( 2 )] public
		XmlAppQuality   Quality; 
}

[XmlType("Spec")]
[ProtoBuf.ProtoContract]
public class XmlAppQualityBySpecs
{		
		[XmlAttribute]
		[ProtoBuf.ProtoMember( 1 )] public
		string  Cpu;
		
		[XmlAttribute]
		[ProtoBuf.ProtoMember( 2 )] public
		int  CpuFreq;

		[XmlAttribute]
		[ProtoBuf.ProtoMember( 3 )] public
		string  Gfx;
		
		[XmlAttribute]
		[ProtoBuf.ProtoMember( 4 )] public
		int Height;
        
		[ProtoBuf.ProtoMember( 5 )] public
		XmlAppQuality  Quality;
		
		[XmlAttribute]
		[ProtoBuf.ProtoMember( 6 )] public
		int Width;
}
