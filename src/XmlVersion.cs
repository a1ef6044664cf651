/*
 * Describes one version with its id, flags, servers and bundles, serialized as a Version element.
 * Bundles are found by Id through FindBundle and updated in place. CreateNode round-trips the
 * object through XmlSerializer into a node of a caller's document.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

[XmlType ("Version")]
public class XmlVersion
{
	[XmlArrayAttribute, XmlArrayItemAttribute ("Server")]
	public XmlAppServer[] Servers;

	/// <summary>
	/// Stays null until AddBundle or the setter assigns it, so each method checks for null first.
	/// </summary>
	List<XmlBundle> bundleList;
	int id;
	bool mainBundleChanged;
	bool mandatory;

	public XmlVersion (int id, bool mainBundleChanged, bool mandatory, XmlAppServer[] servers)
	{
		Id = id;
		MainBundleChanged = mainBundleChanged;
		Mandatory = mandatory;
		Servers = servers;
	}
	/// <summary>
	/// By default a version is mandatory, has a changed main bundle and has no servers.
	/// </summary>
	public XmlVersion () : this (0, true, true, new XmlAppServer[0])
	{
	}

	[XmlArray ("Bundles"), XmlArrayItem ("Bundle")]
	public List<XmlBundle> BundleList {
		get {
			return bundleList;
		}
		set { bundleList = value; }
	}

	[XmlAttribute]
	public int Id {
		get {
			return id;
		}
		set { id = value; }
	}

	[XmlAttribute]
	public bool MainBundleChanged {
		get {
			return mainBundleChanged;
		}
		set { mainBundleChanged = value; }
	}

	[XmlAttribute]
	public bool Mandatory {
		get {
			return mandatory;
		}
		set { mandatory = value; }
	}

	public void AddBundle (XmlBundle bundle)
	{
		if (BundleList == null) {
			BundleList = new List<XmlBundle> ();
		}
		BundleList.Add (bundle);
	}

	public XmlNode CreateNode (XmlDocument document)
	{
		using (MemoryStream stream = new MemoryStream ()) {
			using (XmlWriter writer = XmlWriter.Create (stream)) {
				XmlSerializer serializer = new XmlSerializer (GetType ());
				serializer.Serialize (writer, this);
			}
			// The writer is disposed first so its output is flushed; without the rewind the reader
			// would find nothing.
			stream.Seek (0, SeekOrigin.Begin);
			using (XmlReader reader = XmlReader.Create (stream)) {
				// Skips the XML declaration so ReadNode returns the Version element, owned by the
				// document but not inserted.
				reader.MoveToContent ();
				return document.ReadNode (reader);
			}
		}
	}

	public void RemoveAllBundles ()
	{
		if (BundleList != null) {
			BundleList.Clear ();
		}
	}

	/// <summary>
	/// Does nothing if no bundle has that Id, like UpdateSize.
	/// </summary>
	public void UpdateMd5 (string bundle, string md5)
	{
		XmlBundle xmlBundle = FindBundle (bundle);
		if (xmlBundle != null) {
			xmlBundle.Md5 = md5;
		}
	}

	public void UpdateSize (string bundle, long size)
	{
		XmlBundle xmlBundle = FindBundle (bundle);
		if (xmlBundle != null) {
			xmlBundle.Size = size;
		}
	}

    /// <summary>
    /// Finds the bundle.
    /// </summary>
    /// <param name="name">Name.</param>
	internal XmlBundle FindBundle (string name)
	{
		XmlBundle result = null;
		if (BundleList != null) {
			// Takes the first bundle whose Id matches exactly, case-sensitive, else null.
			result = BundleList.FirstOrDefault (b => b.Id.Equals (name));
		}
		return result;
	}
}
