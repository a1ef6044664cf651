// Stand-in of the Java AudioPlugin: reports the device's sound setting (muted or not) from its settings.
namespace AndroidPlugins
{
	public class AudioPlugin : JavaPlugin
	{
		/// <summary>Settings: whether the device's sound is muted.</summary>
		public bool Muted;

		public AudioPlugin() : base("AudioPluginManager") { }

		public void Init(string parameter)
		{
			Record("Init", parameter);
			Answer("sound", Muted ? "muted" : "unmuted");
		}
	}
}
