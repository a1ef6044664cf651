using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// Decides whether a contact found between two bodies is kept.
	/// </summary>
	public delegate bool ContactFilterHandler(Body first, Body second, ref Vec3 point, ref Vec3 normal, float penetration);
}
