// Stand-in of the Unity engine: assets read from the data folder (Resources, asset bundles, WWW), textures as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		PVRTC_RGB2 = 30,
		PVRTC_RGBA2 = 31,
		PVRTC_RGB4 = 32,
		PVRTC_RGBA4 = 33,
		ETC_RGB4 = 34,
		ATC_RGB4 = 35,
		ATC_RGBA8 = 36
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public partial class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	/// <summary>A blank placeholder of its size: its pixels are kept in an array and nothing is drawn.</summary>
	public sealed partial class Texture2D : Texture
	{
		private Color[] m_Pixels;
		private TextureFormat m_Format;
		private bool m_MipMap;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			name = "";
			m_Format = format;
			m_MipMap = mipmap;
			Allocate(width, height);
		}

		private void Allocate(int width, int height)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Pixels = new Color[m_Width * m_Height];
		}

		public TextureFormat format { get { return m_Format; } }

		private int Index(int x, int y)
		{
			x = ((x % m_Width) + m_Width) % m_Width;
			y = ((y % m_Height) + m_Height) % m_Height;
			return y * m_Width + x;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Pixels.Length == 0)
				return new Color(0f, 0f, 0f, 0f);
			return m_Pixels[Index(x, y)];
		}

		private Color Stored(Color c)
		{
			if (m_Format == TextureFormat.Alpha8)
				return new Color(1f, 1f, 1f, Mathf.Clamp01(c.a));
			return new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), Mathf.Clamp01(c.a));
		}

		public Color GetPixelBilinear(float u, float v)
		{
			if (m_Pixels.Length == 0)
				return new Color(0f, 0f, 0f, 0f);
			float x = u * m_Width - 0.5f;
			float y = v * m_Height - 0.5f;
			int x0 = Mathf.FloorToInt(x);
			int y0 = Mathf.FloorToInt(y);
			float fx = x - x0;
			float fy = y - y0;
			Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(a, b, fy);
		}

		public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length)
				throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data.");
			for (int i = 0; i < colors.Length; i++)
				m_Pixels[i] = Stored(colors[i]);
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		internal static bool ImageSize(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data == null)
				return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length)
				{
					if (data[i] != 0xFF)
					{
						i++;
						continue;
					}
					byte marker = data[i + 1];
					int len = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3)
					{
						height = (data[i + 5] << 8) | data[i + 6];
						width = (data[i + 7] << 8) | data[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}

		internal static Texture2D Placeholder(string name, byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h))
			{
				w = 2;
				h = 2;
			}
			Texture2D t = new Texture2D(w, h);
			t.name = name;
			return t;
		}

		internal override Object CloneAsset()
		{
			Texture2D t = new Texture2D(m_Width, m_Height, m_Format, m_MipMap);
			t.m_Pixels = (Color[])m_Pixels.Clone();
			t.filterMode = filterMode;
			return t;
		}
	}

	public partial class TextAsset : Object
	{
		private readonly byte[] m_Bytes;

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			m_Bytes = bytes ?? new byte[0];
		}

		public string text { get { return DecodeText(m_Bytes); } }
		public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

		internal static string DecodeText(byte[] data)
		{
			if (data == null)
				return "";
			if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
				return Encoding.UTF8.GetString(data, 3, data.Length - 3);
			if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
				return Encoding.Unicode.GetString(data, 2, data.Length - 2);
			return Encoding.UTF8.GetString(data);
		}

		public override string ToString() { return text; }
	}

	/// <summary>Turns a file's bytes into the asset its extension names.</summary>
	internal static class AssetReader
	{
		private static readonly string[] s_TextExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".htm", ".html", ".yaml", ".fnt" };
		private static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".tif", ".tiff", ".exr", ".iff", ".pict" };
		private static readonly string[] s_AudioExtensions = { ".wav", ".ogg", ".mp3", ".aif", ".aiff", ".mod", ".it", ".xm", ".s3m" };
		private static readonly string[] s_FontExtensions = { ".ttf", ".otf" };

		internal static Object FromBytes(string fileName, byte[] data, Type type)
		{
			string ext = Path.GetExtension(fileName).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(fileName);
			Object result;
			if (s_ImageExtensions.Contains(ext))
				result = Texture2D.Placeholder(name, data);
			else if (s_AudioExtensions.Contains(ext))
				result = new AudioClip { name = name, length = 1f };
			else if (s_FontExtensions.Contains(ext))
				result = new Font { name = name };
			else if (s_TextExtensions.Contains(ext) || type == null || typeof(TextAsset).IsAssignableFrom(type))
				result = new TextAsset(name, data);
			else
				return null;
			if (type != null && !type.IsInstanceOfType(result))
				return null;
			return result;
		}
	}

	public sealed partial class Resources
	{
		private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		internal static void Reset()
		{
			lock (s_Loaded)
				s_Loaded.Clear();
		}

		private static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

		/// <summary>The asset at that path under the data folder's Resources folder (path without extension), or null.</summary>
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		internal static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			string key = path.Replace('\\', '/') + "|" + systemTypeInstance.FullName;
			lock (s_Loaded)
			{
				Object cached;
				if (s_Loaded.TryGetValue(key, out cached) && cached != null)
					return cached;
				string full = Path.Combine(Root, path.Replace('\\', '/'));
				string dir = Path.GetDirectoryName(full);
				string file = Path.GetFileName(full);
				if (!Directory.Exists(dir))
					return null;
				foreach (string candidate in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
				{
					if (Path.GetFileNameWithoutExtension(candidate) != file || candidate.EndsWith(".meta"))
						continue;
					Object asset = AssetReader.FromBytes(candidate, File.ReadAllBytes(candidate), systemTypeInstance == typeof(Object) ? null : systemTypeInstance);
					if (asset != null)
					{
						s_Loaded[key] = asset;
						return asset;
					}
				}
				return null;
			}
		}

		/// <summary>Drops the asset from memory: a later Load reads it again.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			if ((object)assetToUnload == null)
				return;
			lock (s_Loaded)
			{
				foreach (string key in s_Loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
					s_Loaded.Remove(key);
			}
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			Reset();
			GC.Collect();
			return new AsyncOperation();
		}
	}

	public partial class AsyncOperation
	{
		public bool isDone { get { return true; } }
	}

	/// <summary>An asset bundle of the stand-in: a folder, or a zip file, whose files are its assets (looked up by name without extension).</summary>
	public sealed partial class AssetBundle : Object
	{
		private static readonly List<AssetBundle> s_Open = new List<AssetBundle>();
		private readonly Dictionary<string, Func<byte[]>> m_Entries = new Dictionary<string, Func<byte[]>>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string> m_FileNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly List<Object> m_LoadedObjects = new List<Object>();
		private string m_Source;

		internal static void Reset()
		{
			foreach (AssetBundle b in s_Open.ToArray())
				b.Unload(false);
			s_Open.Clear();
		}

		private AssetBundle() { }

		internal static AssetBundle FromFolder(string folder)
		{
			AssetBundle b = new AssetBundle();
			b.m_Source = Path.GetFullPath(folder);
			b.name = Path.GetFileName(folder.TrimEnd('/', '\\'));
			foreach (string f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
			{
				if (f.EndsWith(".meta"))
					continue;
				string path = f;
				b.Add(Path.GetRelativePath(folder, f), () => File.ReadAllBytes(path));
			}
			return b.Open();
		}

		internal static AssetBundle FromBytes(string source, byte[] data)
		{
			if (data == null || data.Length < 4 || data[0] != 'P' || data[1] != 'K')
			{
				Debug.LogError("The file can not be loaded because it was created for another build target that is not compatible with this platform.");
				return null;
			}
			AssetBundle b = new AssetBundle();
			b.m_Source = source;
			b.name = Path.GetFileNameWithoutExtension(source);
			using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
			{
				foreach (ZipArchiveEntry e in zip.Entries)
				{
					if (e.FullName.EndsWith("/"))
						continue;
					MemoryStream ms = new MemoryStream();
					using (Stream s = e.Open())
						s.CopyTo(ms);
					byte[] bytes = ms.ToArray();
					b.Add(e.FullName, () => bytes);
				}
			}
			return b.Open();
		}

		private AssetBundle Open()
		{
			foreach (AssetBundle other in s_Open)
			{
				if (other.m_Source == m_Source)
				{
					Debug.LogError("The asset bundle '" + m_Source + "' can't be loaded because another asset bundle with the same files is already loaded.");
					return null;
				}
			}
			s_Open.Add(this);
			return this;
		}

		private void Add(string relativePath, Func<byte[]> read)
		{
			string rel = relativePath.Replace('\\', '/');
			string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
			string shortKey = Path.GetFileNameWithoutExtension(rel);
			if (!m_Entries.ContainsKey(key))
			{
				m_Entries[key] = read;
				m_FileNames[key] = rel;
			}
			if (!m_Entries.ContainsKey(shortKey))
			{
				m_Entries[shortKey] = read;
				m_FileNames[shortKey] = rel;
			}
		}

		public bool Contains(string name) { return !m_Destroyed && name != null && m_Entries.ContainsKey(name); }

		public Object Load(string name) { return Load(name, typeof(Object)); }

		internal Object Load(string name, Type type)
		{
			if (m_Destroyed || name == null)
				return null;
			Func<byte[]> read;
			if (!m_Entries.TryGetValue(name, out read))
				return null;
			Object asset = AssetReader.FromBytes(m_FileNames[name], read(), type == typeof(Object) ? null : type);
			if (asset != null)
				m_LoadedObjects.Add(asset);
			return asset;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in m_LoadedObjects)
					o.m_Destroyed = true;
			}
			m_LoadedObjects.Clear();
			s_Open.Remove(this);
			m_Destroyed = true;
		}
	}

	/// <summary>Versions of downloads kept by WWW.LoadFromCacheOrDownload, in a file in persistentDataPath.</summary>
	public sealed partial class Caching
	{
		private static readonly object s_Lock = new object();

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "Caching.txt"); } }

		public static bool IsVersionCached(string url, int version)
		{
			lock (s_Lock)
				return File.Exists(FilePath) && File.ReadAllLines(FilePath).Contains(url + "\t" + version);
		}

		internal static void MarkCached(string url, int version)
		{
			lock (s_Lock)
			{
				if (IsVersionCached(url, version))
					return;
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				File.AppendAllText(FilePath, url + "\t" + version + "\n");
			}
		}
	}

	/// <summary>A real HTTP GET (System.Net.Http) on a background task, or a file read for file:// URLs.</summary>
	public sealed partial class WWW : IDisposable
	{
		private static readonly HttpClient s_Http = new HttpClient();
		private readonly string m_Url;
		private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		private volatile bool m_Done;
		private byte[] m_Bytes = new byte[0];
		private string m_Error;
		private string m_LocalPath;
		private AssetBundle m_Bundle;
		private bool m_BundleMade;
		private readonly int m_CacheVersion = -1;

		public WWW(string url)
		{
			m_Url = url;
			Task.Run(Fetch);
		}

		private WWW(string url, int cacheVersion) : this(url) { m_CacheVersion = cacheVersion; }

		private async Task Fetch()
		{
			try
			{
				Uri uri;
				if (m_Url != null && m_Url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(m_Url, UriKind.Absolute, out uri))
				{
					string path = Uri.UnescapeDataString(uri.LocalPath);
					m_LocalPath = path;
					if (File.Exists(path))
						m_Bytes = File.ReadAllBytes(path);
					else if (!Directory.Exists(path))
						m_Error = "Couldn't open file " + path;
				}
				else
				{
					using (HttpResponseMessage response = await s_Http.GetAsync(m_Url, m_Cancel.Token).ConfigureAwait(false))
					{
						m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if (!response.IsSuccessStatusCode)
							m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				if (m_Error == null && m_CacheVersion >= 0)
					Caching.MarkCached(m_Url, m_CacheVersion);
			}
			catch (Exception e)
			{
				m_Error = e is OperationCanceledException ? "Aborted" : e.GetBaseException().Message;
			}
			finally
			{
				m_Done = true;
			}
		}

		public string url { get { return m_Url; } }
		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Done ? 1f : 0f; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
		public string text { get { return m_Done ? TextAsset.DecodeText(m_Bytes) : ""; } }

		public AssetBundle assetBundle
		{
			get
			{
				if (!m_Done || m_Error != null)
					return null;
				if (!m_BundleMade)
				{
					m_BundleMade = true;
					if (m_LocalPath != null && Directory.Exists(m_LocalPath))
						m_Bundle = AssetBundle.FromFolder(m_LocalPath);
					else
						m_Bundle = AssetBundle.FromBytes(m_LocalPath ?? m_Url, m_Bytes);
				}
				return m_Bundle;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, version); }

		private const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

		public static string EscapeURL(string s)
		{
			if (s == null)
				return null;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == ' ')
					sb.Append('+');
				else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0)
					sb.Append('%').Append(b.ToString("X2"));
				else
					sb.Append((char)b);
			}
			return sb.ToString();
		}

		public void Dispose()
		{
			if (!m_Done)
				m_Cancel.Cancel();
		}
	}
}
