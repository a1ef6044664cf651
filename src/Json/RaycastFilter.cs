using AssetStreaming;

namespace Json
{
	/// <summary>
	/// Decides whether a ray hit on a body (with the surface normal and the fraction along the ray) counts.
	/// </summary>
	public delegate bool RaycastFilter(Body body, Vec3 normal, float fraction);
}
