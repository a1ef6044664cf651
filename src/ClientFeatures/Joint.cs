namespace ClientFeatures
{
	/// <summary>
	/// A constraint between two bodies, as a BodyGroup lists them.
	/// </summary>
	public abstract class Joint
	{
	}
}
