namespace HasOffers
{
	/// <summary>
	/// Receives the answers of a store plugin (each answer split at ';', its name first).
	/// </summary>
	public interface IPurchaseStore
	{
		/// <summary>
		/// Key that the store signs its purchases with.
		/// </summary>
		string getPublicKey();

		void HandleInventory(string[] args);

		bool HandlePurchase(string[] args);

		void HandleOpenPurchases(string[] args);

		void HandleSuccess(string[] args);

		void HandleError(string[] args);

		void HandleRefresh(string[] args);

		void HandleEmptyResponse(string[] args);

		void OnUnknownResponse(string[] args);
	}
}
