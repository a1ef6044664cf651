// Stand-in of the common part of the game's Java plugins: each answers its manager in the game by UnitySendMessage(manager, "Callback", "name;value;...").
using System.Collections.Generic;

namespace AndroidPlugins
{
	/// <summary>Base of the plugin stand-ins: records the calls it was sent and answers the game's plugin manager.</summary>
	public abstract class JavaPlugin
	{
		/// <summary>Every call the game made, as "method(arg, arg)".</summary>
		public readonly List<string> Calls = new List<string>();

		/// <summary>Name of the GameObject that receives the answers (the game's plugin manager).</summary>
		public string Receiver { get; set; }

		protected JavaPlugin(string receiver)
		{
			Receiver = receiver;
		}

		protected void Record(string method, params string[] args)
		{
			Calls.Add(method + "(" + string.Join(", ", args) + ")");
			UnityEngine.Debug.Log(GetType().Name + "." + Calls[Calls.Count - 1], null);
		}

		/// <summary>Sends the answer to the manager's Callback, on the next frame.</summary>
		protected void Answer(params string[] fields)
		{
			PluginMessagePump.Post(Receiver, "Callback", string.Join(";", fields));
		}
	}
}
