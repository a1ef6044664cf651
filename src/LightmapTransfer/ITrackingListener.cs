using System.Collections.Generic;
using Configuration;

namespace LightmapTransfer
{
	/// <summary>
	/// Receives the tracking events that states report (ServiceLocator.TrackingListener), e.g. the Flurry plugin.
	/// </summary>
	public interface ITrackingListener
	{
		/// <summary>
		/// A state of the application started or stopped.
		/// </summary>
		void OnLifecycleMessage(GameMessage message);

		/// <summary>
		/// A session of the application started or ended.
		/// </summary>
		void OnSessionMessage(GameMessage message);

		void LogEvent(string eventName, Dictionary<string, string> parameters = null);

		void LogTimedEvent(string eventName, Dictionary<string, string> parameters = null);

		void EndTimedEvent(string eventName);

		void LogPageView();

		void ReportError(string errorId, string message, string exceptionClass);
	}
}
