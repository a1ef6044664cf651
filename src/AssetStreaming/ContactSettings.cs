namespace AssetStreaming
{
	/// <summary>
	/// Tuning of the contact solver of a World.
	/// </summary>
	public class ContactSettings
	{
		/// <summary>
		/// Penetration the solver leaves alone (removing it all makes resting bodies jitter).
		/// </summary>
		public float AllowedPenetration = 0.01f;

		/// <summary>
		/// Share of the remaining penetration removed each step.
		/// </summary>
		public float BiasFactor = 0.25f;

		public int Iterations = 10;

		public void SetAllowedPenetration(float penetration)
		{
			this.AllowedPenetration = penetration;
		}
	}
}
