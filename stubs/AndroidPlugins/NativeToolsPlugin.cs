// Stand-in of the Java NativeToolsPlugin: answers the memory queries with this process's memory use.
using System;
using System.Diagnostics;

namespace AndroidPlugins
{
	public class NativeToolsPlugin : JavaPlugin
	{
		public NativeToolsPlugin() : base("NativeToolsPluginManager") { }

		public bool LogEnabled { get; private set; }

		public void EnableLog(string enabled)
		{
			Record("EnableLog", enabled);
			LogEnabled = enabled == "1";
		}

		/// <summary>Memory info in kB: "total;managed".</summary>
		public string GetMemoryInfo()
		{
			Record("GetMemoryInfo");
			return GetTotalMemoryConsumption() + ";" + (GC.GetTotalMemory(false) / 1024);
		}

		/// <summary>Memory the process uses, in kB.</summary>
		public string GetTotalMemoryConsumption()
		{
			Record("GetTotalMemoryConsumption");
			using (Process process = Process.GetCurrentProcess())
			{
				return (process.WorkingSet64 / 1024).ToString();
			}
		}
	}
}
