namespace App.Globals
{
	/// <summary>
	/// What a group of runtime flags is set to: left as configured, all on, or all off.
	/// </summary>
	public enum RuntimeGroup
	{
		DEFAULT,
		ENABLED,
		DISABLED,
	}
}
