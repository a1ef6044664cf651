namespace Circuits
{
	/// <summary>
	/// Collision shape made of child shapes placed in the body's frame.
	/// </summary>
	public interface ICompoundShape
	{
		void AddChild(CollisionShape shape, Geometry.Vector3Data position, Geometry.RotationData rotation);

		void RemoveChild(CollisionShape shape);

		void Build();
	}
}
