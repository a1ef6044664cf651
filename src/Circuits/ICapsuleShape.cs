namespace Circuits
{
	/// <summary>
	/// Capsule collision shape.
	/// </summary>
	public interface ICapsuleShape
	{
		void SetDimensions(float radius, float length);
	}
}
