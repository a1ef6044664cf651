using System.Collections.Generic;

namespace LightmapTransfer
{
	/// <summary>
	/// Receives the tracking events that states report (ServiceLocator.TrackingListener), e.g. the Flurry plugin.
	/// </summary>
	public interface ITrackingListener
	{
		void LogEvent(string eventName, Dictionary<string, string> parameters = null);

		void LogPageView();
	}
}
