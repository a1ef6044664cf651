namespace Circuits
{
	/// <summary>
	/// Collision shape of a single point.
	/// </summary>
	public interface IPointShape
	{
	}
}
