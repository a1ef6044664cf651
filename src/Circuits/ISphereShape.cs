namespace Circuits
{
	/// <summary>
	/// Sphere collision shape.
	/// </summary>
	public interface ISphereShape
	{
	}
}
