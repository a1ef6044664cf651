namespace AssetStreaming
{
	/// <summary>
	/// Friction and bounce of a body's surface.
	/// </summary>
	public class SurfaceMaterial
	{
		public float StaticFriction = 0.6f;

		public float KineticFriction = 0.3f;

		public float Restitution;
	}
}
