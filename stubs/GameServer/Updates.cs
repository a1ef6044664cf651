// Stand-in of the game's update server (the package's ".../updates" address: version.xml, the live-asset archive, the news
// feeds), which serves the files of a folder as they are, and of the server's version check at authorize.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GameServerStandIn
{
	public partial class GameServer
	{
		private const string UpdatesPath = "/updates/";

		/// <summary>The folder that GET .../updates/&lt;file&gt; reads (the console program's default: data/updates above its working folder); null serves none.</summary>
		public string UpdatesFolder { get; set; }

		/// <summary>The version hash of the game's current version; authorize refuses another one as outdated. Null accepts every version.</summary>
		public string CurrentVersionHash { get; set; }

		/// <summary>The hash that the game sends as versionhash for a version: MD5 of "&lt;product identifier&gt;/&lt;main bundle version&gt;", lower-case hex.</summary>
		public static string VersionHash(string productAndVersion)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(productAndVersion))).ToLowerInvariant();
		}

		private static bool IsUpdatePath(string path)
		{
			return path.StartsWith(UpdatesPath, StringComparison.Ordinal) || path.StartsWith("/test" + UpdatesPath, StringComparison.Ordinal);
		}

		private byte[] ServeUpdate(string path, out int status)
		{
			string folder = UpdatesFolder != null ? Path.GetFullPath(UpdatesFolder) : null;
			string file = folder != null ? Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(path.Substring(path.IndexOf(UpdatesPath, StringComparison.Ordinal) + UpdatesPath.Length)))) : string.Empty;
			if (folder == null || !file.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
			{
				status = 404;
				return Encoding.ASCII.GetBytes("no such file");
			}

			status = 200;
			if (Log != null)
			{
				Log("update file: " + file);
			}

			return File.ReadAllBytes(file);
		}

		/// <summary>data/updates in the working folder or one above it; null if there is none.</summary>
		public static string FindUpdatesFolder()
		{
			for (string dir = Directory.GetCurrentDirectory(); dir != null; dir = Path.GetDirectoryName(dir))
			{
				string updates = Path.Combine(dir, "data", "updates");
				if (Directory.Exists(updates))
				{
					return updates;
				}
			}

			return null;
		}
	}

	public partial class Commands
	{
		/// <summary>ERROR_INVALIDVERSION when the game sends another version hash than the server's current version.</summary>
		private Reply CheckVersion(Args args)
		{
			string current = server.CurrentVersionHash;
			if (current == null || string.Equals(args.Str("versionhash", string.Empty), current, StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}

			return Reply.Error(ErrorCode.INVALIDVERSION, "This version of the game is outdated.");
		}
	}
}
