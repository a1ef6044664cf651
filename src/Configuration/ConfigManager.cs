/*
 * Keeps one shared manager, created on first use, that maps an owner type (such as AppConfig or
 * ProjectConfig) to a source record and that record's list of loaded sections. AddSource and Load
 * register a source and fill it through LoadSource. In the editor, LoadSource reads files from the
 * source folder. Otherwise it reads the names listed by an asset bundle and/or an XML name list at
 * AssetPath. Lookups scan one source's entries for the first section assignable to the requested
 * type. An owner must be registered before GetSection, HasSection or SaveSection can find
 * anything; if it is not, they log an error and return without a result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using UnityEngine;
using App.Globals;
using AssetStreaming;
using LightmapTransfer;

namespace Configuration {

	/// <summary>
	/// Application configuration manager
	/// </summary>
	public class ConfigManager {
	
		/// <summary>
		/// Created by the first GetInstance call and kept for the whole session; all owner types
		/// share its source table.
		/// </summary>
		private static ConfigManager instance = null;
		
		/// <summary>
		/// Configuration sources by owner type
		/// </summary>
		private Dictionary<Type,ConfigSource> sources = new Dictionary<Type,ConfigSource>();
			
		//--------------------------------
		// Public (static) members
		//--------------------------------
	
		public static ConfigManager GetInstance() {
			return instance ?? (instance = new ConfigManager());
		}
		
		//--------------------------------
		// Public members
		//--------------------------------
		
		/// <summary>
		/// Load configuration source, reloading it if already registered
		/// </summary>
		public void Load<T>( string folderPath, string bundleName = null, string assetPath = null, bool isEssential = true ) {
			// Passes reload = true, so an owner that is already registered gets its folder path
			// replaced and its entries read again. Its bundle and asset paths stay as they were
			// when it was first registered.
			AddSource<T>(folderPath, bundleName, assetPath, isEssential, true);
		}
		
		/// <summary>
		/// Return section config data
		/// </summary>
		/// <returns></returns>
		public T GetSection<T>( Type sectionType )  where T : XmlSection {
			// Passes tell = true, so a missing section is logged as an error. HasSection passes
			// false to test quietly, but an unregistered owner is still logged inside
			// GetSectionEntry.
			return GetSection<T>(sectionType, true);
		}
		
		/// <summary>
		/// Test if section data is available
		/// </summary>
		/// <returns></returns>
		public bool HasSection<T>( Type sectionType ) where T : XmlSection {
			return this.GetSection<T>(sectionType, false) != null;
		}
		
		/// <summary>
		/// Feeds the UTF-8 bytes of the given string through Md5Digest and returns the resulting
		/// digest bytes.
		/// </summary>
		public static byte[] ComputeHash( string path ) {
			byte[] bytes = Encoding.UTF8.GetBytes(path);
			Md5Digest md5enc = new Md5Digest();
			md5enc.Update(bytes);
			return md5enc.Digest();
		}
				
		/// <summary>
		/// Test if configuration source is registered
		/// </summary>
		/// <returns></returns>
		public bool HasSource<T>()  {
			return this.sources.ContainsKey( typeof(T) );
		}

		/// <summary>
		/// Register and load configuration source
		/// </summary>
		/// <typeparam name="T"></typeparam>
		public void AddSource<T>( string folderPath = null, string bundleName = null, string assetPath = null, bool isEssential = true, bool reload = false ) {
			ConfigSource source;
			// The first registration stores all three paths and loads at once. A later call for
			// the same owner does nothing unless reload is set, and its bundle and asset arguments
			// are ignored either way.
			if ( !this.sources.TryGetValue(typeof(T),out source) ) {
				source = new ConfigSource() { FolderPath = folderPath, BundleName = bundleName, AssetPath = assetPath };
				this.sources.Add(typeof(T),source);
				this.LoadSource(source,isEssential);
			}
			else if ( reload ) {
				source.FolderPath = folderPath;
				this.LoadSource(source,isEssential);
			}
		}
		
		/// <summary>
		/// Both branches load the same way: the entries are replaced by sections parsed from each
		/// byte array, read as UTF-8 XML. A source created here has no folder, bundle or asset
		/// path.
		/// </summary>
		public void LoadFromBytes<T>( IEnumerable<byte[]> assetBytes, bool isEssential = true ) {
			ConfigSource source;
			if ( !this.sources.TryGetValue(typeof(T),out source) ) {
				source = new ConfigSource();
				this.sources.Add(typeof(T),source);
				this.LoadSource( source, assetBytes, isEssential );
			}
			else
				this.LoadSource( source, assetBytes, isEssential );
		}
		
		/// <summary>
		/// XML data must be serialized after setting values in DEVELOPMENT builds.
		/// WARNING: only call this in development projects. Do not use XmlSerializer in iphone builds
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="section"></param>
		public void SaveSection<T>( XmlSection section ) {
			// Outside the editor the call returns silently and nothing is stored.
			if ( !Application.isEditor )
				return;
				
			ConfigSource source;
			if ( !this.sources.TryGetValue(typeof(T),out source) ) {
				Global.LogErrorMessage( "ConfigManager.Save<" + typeof(T).Name + "> failed, config not initialized (Load must be called before)", null );
				return;
			}
			
			// Looks up the owner T by the section's runtime type, so a derived section replaces
			// the first entry it is assignable to.
			ConfigEntry entry = GetSectionEntry( typeof(T), section.GetType() );
			if ( entry == null ) {
				// A section with no entry yet gets a new file in the source folder: if
				// GetXmlTypeName yields "Name", the path is FolderPath + "/Name.xml".
				string file_path = source.FolderPath + "/" + XmlTools.GetXmlTypeName(section.GetType()) + ".xml";
				XmlTools.SaveXml( file_path, section );
				source.Entries.Add( new ConfigEntry() { XmlPath = file_path, Section = section } );
			}
			else {
				// The in-memory section is replaced, then each file recorded for the entry is
				// rewritten. Entries loaded from bundles or bytes have neither path, so only
				// memory changes for them.
				entry.Section = section;
				if (!string.IsNullOrEmpty(entry.ProtobufPath))
				{
					// Replace PROTO file
					byte[] proto = ProtobufSerializer.Serialize(section);
					Global.WriteFile2(entry.ProtobufPath, proto);
				}
				if (!string.IsNullOrEmpty(entry.XmlPath))
				{
					// Replace XML filename
					XmlTools.SaveXml(entry.XmlPath,section);
				}
			}
		}
		
		//--------------------------------
		// Private
		//--------------------------------		
		
		private class ConfigSource {
			/// <summary>
			/// Either or both of BundleName and AssetPath may be set; in the editor only FolderPath
			/// is used.
			/// </summary>
			public string 			BundleName;
			public string 			AssetPath;
			public string 			FolderPath;
			public List<ConfigEntry> Entries = new List<ConfigEntry>();				
		}
		
		/// <summary>
		/// A section plus the files it came from. When playing in the editor, a section loaded from
		/// protobuf also records its companion XML path.
		/// </summary>
		private class ConfigEntry {
			public string ProtobufPath;
			public XmlSection Section;
			public string XmlPath;
		}

		private void LoadSource( ConfigSource source, bool required = true ) {
			// Clearing first means that reloading replaces the sections instead of adding
			// duplicates.
			source.Entries.Clear();

			// EDITOR ONLY: always load XML files from folder in editor session!
			if ( Application.isEditor ) {
				// In the editor, the bundle and asset-path branches below are never reached.
				LoadFromFileSystem( source, required );
				return;
			}
			
			// load from bundle
			if (source.BundleName != null) {
				AssetBundleManager bundle = ServiceLocator.Get<AssetBundleManager>();
				string[] names = bundle.GetBundleContent(source.BundleName,required);
				// A missing bundle listing is only logged, and loading still goes on with
				// AssetPath.
				if ( names == null ) {
					Global.LogErrorMessage( "ConfigManager.ForceLoad failed, could not obtain content of bundle " + source.BundleName, null );				
				}
				else {
					foreach ( string name in names ) {
						// Live asset bytes, when available for a name, take precedence over the
						// bundle's own copy.
						byte[] data = LiveAssetLoader.GetLiveAssetBytes(name);
						DataSource stream;
						if ( data != null )
							stream = new MemoryDataSource( name, data, required );
						else
							stream = new AssetBundleDataSource( name, required, null );
						// Null results (unreadable or non-section content) are skipped, not
						// stored.
						XmlSection section = this.LoadSection( stream );
						if ( section != null ) 
							source.Entries.Add( new ConfigEntry() {Section = section} );
					}
				}
			}
			
			{   // load xml folder from bundle
				if (source.AssetPath != null) {
					// The XML at AssetPath lists asset names; each is read from live bytes or else
					// from Resources.
					XmlAssetBundleContent content = XmlTools.LoadXml<XmlAssetBundleContent>(source.AssetPath, true);
					if ( content != null ) {
						foreach ( string name in content.Names ) {
							byte[] data = LiveAssetLoader.GetLiveAssetBytes(name);
							DataSource stream;
							if ( data != null )
								stream = new MemoryDataSource( name, data, required );
							else
								stream = new ResourcesDataSource( name, required );
							XmlSection section = this.LoadSection( stream );
							if ( section != null ) 
								source.Entries.Add( new ConfigEntry() {Section = section} );
						}
					}
				}
			}
		}
		
		private T GetSection<T>( Type sectionType, bool tell ) where T : XmlSection {
			ConfigEntry entry = this.GetSectionEntry( sectionType, typeof(T) );
			if ( tell && entry == null )
				Global.LogErrorMessage( "ConfigManager.GetSectionEntry: Section " + typeof(T).Name + " not found", null );
							
			// The entry was matched by assignability to T, so the cast keeps its section.
			return entry != null ? entry.Section as T : null;
		}
		
		private ConfigEntry GetSectionEntry( Type sectionType, Type t ) {
			ConfigSource f;
			if ( !this.sources.TryGetValue(sectionType,out f) ) {
				Global.LogErrorMessage( "ConfigManager.GetSectionEntry(" + sectionType.Name + ") failed, config not loaded", null );
				return null;
			}
							
			// sectionType is used here as the owner key. Entries are searched in load order, so
			// when playing in the editor a protobuf-loaded section is found before any XML one.
			return (f.Entries.Where( (k) => t.IsAssignableFrom(k.Section.GetType()) ).FirstOrDefault());
		}

		private void LoadSource( ConfigSource source, IEnumerable<byte[]> assetBytes, bool force_load ) {
			source.Entries.Clear();
			
			foreach ( byte[] bytes in assetBytes ) {
				// force_load is passed as XmlTools' third argument. Anything that does not parse
				// to an XmlSection is dropped.
				XmlSection section = XmlTools.LoadXmlFromString(Encoding.UTF8.GetString(bytes), null, force_load ) as XmlSection;
				if ( section != null ) {
					source.Entries.Add( new ConfigEntry() { Section = section } );
				}
			}
		}

		/// <summary>
		/// Loads all resources from folder 
		/// </summary>
		private void LoadFromFileSystem( ConfigSource source, bool force_load ) {
		
			// only available in the editor
			if ( !Application.isEditor ) {
				Global.LogErrorMessage( "ConfigApp.LoadFromFileSystem('" + source.FolderPath + "') can only be called in the editor mode", null );
				return;
			}
		    
			// check if the XML folder exists:
			if ( !Directory.Exists( source.FolderPath ) ) {
				// A missing folder is created and the source is left empty. The assertion fails
				// only when the folder still does not exist and loading was required.
				Global.EnsureDirectory( source.FolderPath );
				Global.AssertMessage( Directory.Exists( source.FolderPath ) || !force_load, "ConfigApp.LoadFromFileSystem('" + source.FolderPath + "'): Path does not exist" );
				return;
			}
			
			// Protobuf files are read only in play mode; edit mode reads only the XML files.
			if ( Application.isPlaying ) {
				// load PROTO
				foreach ( string file in Global.GetDirectoryContent2(source.FolderPath,false).Where( (k) => IsProtoPath(k) ) ) {
					XmlSection section = ProtobufSerializer.Deserialize<XmlSection>( new FileDataSource(file, force_load)  );
					if ( section == null )
						continue;
					source.Entries.Add( new ConfigEntry() { Section = section, ProtobufPath = file, XmlPath = ProtobufSerializer.XmlPathOf(file) } );
				}
			}
			
			// load XML
			foreach ( string file in Global.GetDirectoryContent2(source.FolderPath,false).Where( (k) => IsXmlPath(k) ) ) {
				// An XML file whose path ProtobufSerializer reports as already loaded is skipped,
				// so the same section is not added twice.
				if ( Application.isPlaying && ProtobufSerializer.LoadedXmlPaths().Contains(file) )
					 continue; // skip if protobuf file with same name is available

				XmlSection section = XmlTools.LoadXml<XmlSection>( file, force_load );
				if ( section == null )
					continue;
				source.Entries.Add( new ConfigEntry() { Section = section, XmlPath = file } );
			}
		}
		
		/// <summary>
		/// Load proto/XML content ( F.E. used by BundleProvider for app configuration support )
		/// </summary>
		private XmlSection LoadSection( DataSource stream ) {
			// This test is case-sensitive, while IsProtoPath ignores case.
			if ( stream.Location.EndsWith(".protobuf.bytes") ) {
				return ProtobufSerializer.Deserialize<XmlSection>( stream );					
			}
			
			string xml = stream.ReadText();
			if ( xml == null )
				return null;
				
			// Unlike LoadSource with bytes, this always passes true as XmlTools' third argument.
			return XmlTools.LoadXmlFromString( xml, null, true ) as XmlSection;
		}
		
		private static bool IsProtoPath( string file ) {
			return file.EndsWith(".protobuf.bytes",StringComparison.OrdinalIgnoreCase);
		}
		
		private static bool IsXmlPath( string file ) {
			return file.EndsWith(".xml",StringComparison.OrdinalIgnoreCase);
		}
	
	}
}
