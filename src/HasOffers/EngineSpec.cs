namespace HasOffers
{
	/// <summary>
	/// The engine part a vehicle carries, by name (its figures are in the vehicle's EngineData).
	/// </summary>
	public class EngineSpec
	{
		public string Name = string.Empty;
	}
}
