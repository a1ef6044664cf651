namespace Circuits
{
	/// <summary>
	/// Collision shape made of child shapes placed in the body's frame.
	/// </summary>
	public interface ICompoundShape
	{
	}
}
