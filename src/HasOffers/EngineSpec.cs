namespace HasOffers
{
	/// <summary>
	/// The engine part a vehicle carries (its figures are in the vehicle's EngineData).
	/// </summary>
	public class EngineSpec
	{
	}
}
