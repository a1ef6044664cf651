using AssetStreaming;

namespace ClientFeatures
{
	/// <summary>
	/// A constraint between two bodies, solved by the World with the contacts: prepared once a step, then iterated.
	/// </summary>
	public abstract class Joint
	{
		public Body Body1;

		public Body Body2;

		protected Joint(Body body1, Body body2)
		{
			this.Body1 = body1;
			this.Body2 = body2;
		}

		public abstract void PrepareForIteration(float timeStep);

		public abstract void Iterate();
	}
}
