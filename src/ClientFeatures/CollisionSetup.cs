namespace ClientFeatures
{
	/// <summary>
	/// One-time set up of the collision code shared by every collision resolver: the narrow phase's iteration limit and tolerance.
	/// </summary>
	public static class CollisionSetup
	{
		private static bool initialized;

		private static readonly object sync = new object();

		public static void Initialize()
		{
			lock (CollisionSetup.sync)
			{
				if (CollisionSetup.initialized)
				{
					return;
				}
				ContactDetector.MaximumIterations = 34;
				ContactDetector.CollideEpsilon = 1E-04f;
				CollisionSetup.initialized = true;
			}
		}
	}
}
