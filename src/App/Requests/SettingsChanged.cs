namespace App.Requests
{
	/// <summary>
	/// Broadcast when a property of the current profile (its appearance or its controls) was changed, e.g. by the
	/// values loaded from the server.
	/// </summary>
	public class SettingsChanged
	{
		/// <summary>
		/// The property that changed.
		/// </summary>
		public Property ChangedProperty = Property.APPEARANCE;
	}
}
