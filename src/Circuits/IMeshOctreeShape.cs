namespace Circuits
{
	/// <summary>
	/// Collision shape of static meshes, gathered into one triangle set and then built into a searchable mesh.
	/// </summary>
	public interface IMeshOctreeShape
	{
	}
}
