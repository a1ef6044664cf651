namespace Circuits
{
	/// <summary>
	/// Capsule collision shape.
	/// </summary>
	public interface ICapsuleShape
	{
	}
}
