namespace App.Flow
{
	using App.Globals;
	using LightmapTransfer;

	/// <summary>
	/// Exchanges the player's local state with the servers on request: a synchronization of the archive, whose
	/// handlers queue their transfers (network, purchases, inventory).
	/// </summary>
	public class ExchangeService : ServiceLocator
	{
		public void Request(ServiceLocator requester)
		{
			Global.LogCategoryMessage(LogCat.NETWORK, "ExchangeService: exchange requested" + (requester != null ? " by " + requester.GetType().Name : string.Empty), null);
			Get<ArchiveMessage>().Synchronize();
		}
	}
}
