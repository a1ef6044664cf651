namespace Circuits
{
	/// <summary>
	/// Collision shape of a single point.
	/// </summary>
	public interface IPointShape
	{
		void SetPoint(Geometry.Vector3Data point);
	}
}
