namespace Circuits
{
	/// <summary>
	/// Collision shape taken from the vertices of a mesh.
	/// </summary>
	public interface IMeshShape
	{
		bool SetFromMesh(UnityEngine.Mesh mesh, UnityEngine.Transform transform);
	}
}
