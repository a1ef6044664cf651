namespace Circuits
{
	/// <summary>
	/// Collision shape taken from the vertices of a mesh.
	/// </summary>
	public interface IMeshShape
	{
	}
}
