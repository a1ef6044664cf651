using System.Collections.Generic;
using App.Globals;
using LightmapTransfer;

namespace App.Achievements
{
	/// <summary>
	/// Keeps the debug views of the services by name, so that they can be shown and hidden by name.
	/// </summary>
	public class DebugPanelRegistry : ServiceLocator
	{
		private readonly Dictionary<string, IDebugPanel> panels = new Dictionary<string, IDebugPanel>();

		public void Register(string name, IDebugPanel panel)
		{
			this.panels[name] = panel;
		}
	}
}
