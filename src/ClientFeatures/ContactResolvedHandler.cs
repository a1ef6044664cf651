using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// A contact between two bodies: the touching point on each, the normal (from the second body towards the first) and the depth.
	/// </summary>
	public delegate void ContactResolvedHandler(Body first, Body second, Vec3 firstPoint, Vec3 secondPoint, Vec3 normal, float penetration);
}
