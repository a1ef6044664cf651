using App.Globals;
using Configuration;
using LightmapTransfer;

namespace Geometry
{
	/// <summary>
	/// Keeps one XML document of the player's (profiles, user config, offline profiles) in the persistent storage.
	/// It is loaded on first use; when nothing is stored, it starts as a copy of the application configuration's section of the same class.
	/// </summary>
	public class ProfileStore<T> : ServiceLocator where T : XmlSection, new()
	{
		protected T LoadedData;

		/// <summary>
		/// Storage key: the XML file name of the document class.
		/// </summary>
		protected virtual string StorageKey
		{
			get { return XmlTools.GetXmlTypeName(typeof(T)) + ".xml"; }
		}

		/// <summary>
		/// The document, loaded from storage on first use.
		/// </summary>
		public T GetConfig()
		{
			if (LoadedData == null)
			{
				Load();
			}
			return LoadedData;
		}

		/// <summary>
		/// Replaces the document; null puts back the default document.
		/// </summary>
		public void SetData(T data)
		{
			LoadedData = data ?? CreateDefault();
		}

		/// <summary>
		/// Reads the document from storage, or starts from the default one.
		/// </summary>
		public void Load()
		{
			string xml = new PersistentStorage().Read(StorageKey);
			T data = null;
			if (!string.IsNullOrEmpty(xml))
			{
				data = XmlTools.LoadXmlFromString(xml, typeof(T), true) as T;
				if (data == null)
				{
					Global.LogErrorMessage(GetType().Name + ": stored " + StorageKey + " could not be read, using defaults", null);
				}
			}
			LoadedData = data ?? CreateDefault();
		}

		/// <summary>
		/// Writes the document to storage.
		/// </summary>
		public void Save()
		{
			new PersistentStorage().Write(StorageKey, XmlTools.SaveXmlToString(GetConfig()));
		}

		private T CreateDefault()
		{
			if (AppConfig.IsLoaded() && AppConfig.HasSection<T>())
			{
				return Global.ProtoClone(AppConfig.GetSection<T>());
			}
			return new T();
		}
	}
}
