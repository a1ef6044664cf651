/*
 * Holds one bundle's id, live and test URLs, MD5 and size, all written as attributes of a Bundle
 * element. The serializer attributes, ToString and CreateNode use the same five attribute names,
 * so all three forms match.
 */
using System.Text;
using System.Xml.Serialization;
using System.Xml;

[XmlType ("Bundle")]
public class XmlBundle
{
	string id;
	string md5;
	long size;
	string urlLive;
	string urlTest;

	public XmlBundle (string id, string urlLive, string urlTest, string md5, long size)
	{
		Id = id;
		UrlLive = urlLive;
		UrlTest = urlTest;
		Size = size;
		Md5 = md5;
	}
	/// <summary>
	/// XmlSerializer needs a public parameterless constructor; this one sets every string to empty
	/// and the size to zero.
	/// </summary>
	public XmlBundle () : this (string.Empty, string.Empty, string.Empty, string.Empty, 0)
	{
	}

	[XmlAttribute]
	public string Id {
		get {
			return id;
		}
		set { id = value; }
	}

	/// <summary>
	/// The attribute is named MD5, not Md5, the same spelling ToString and CreateNode use.
	/// </summary>
	[XmlAttribute ("MD5")]
	public string Md5 {
		get {
			return md5;
		}
		set { md5 = value; }
	}

	[XmlAttribute]
	public long Size {
		get {
			return size;
		}
		set { size = value; }
	}

	[XmlAttribute]
	public string UrlLive {
		get {
			return urlLive;
		}
		set { urlLive = value; }
	}

	[XmlAttribute]
	public string UrlTest {
		get {
			return urlTest;
		}
		set { urlTest = value; }
	}

	public override string ToString ()
	{
		StringBuilder sb = new StringBuilder ();
		// Values are appended unescaped; a null property yields an empty value, e.g. Size 5 gives
		// Size="5".
		sb.Append ("<Bundle Id=\"").Append (Id).Append ("\" UrlLive=\"").Append (UrlLive).Append ("\" UrlTest=\"").Append (UrlTest).Append ("\" MD5=\"").Append(Md5).Append ("\" Size=\"").Append (Size).Append ("\" />");
		return sb.ToString ();
	}

	public XmlNode CreateNode (XmlDocument document)
	{
		// The element belongs to the given document but is not inserted; the caller must append
		// it.
		XmlElement node = document.CreateElement ("Bundle");
		XmlAttribute attr1 = document.CreateAttribute ("Id");
		attr1.Value = Id;
		node.Attributes.Append (attr1);
		XmlAttribute attr2 = document.CreateAttribute ("UrlLive");
		attr2.Value = UrlLive;
		node.Attributes.Append (attr2);
		XmlAttribute attr3 = document.CreateAttribute ("UrlTest");
		attr3.Value = UrlTest;
		node.Attributes.Append (attr3);
		XmlAttribute attr4 = document.CreateAttribute ("MD5");
		attr4.Value = Md5;
		node.Attributes.Append (attr4);
		XmlAttribute attr5 = document.CreateAttribute ("Size");
		attr5.Value = Size.ToString ();
		node.Attributes.Append (attr5);
		return node;
	}
}
