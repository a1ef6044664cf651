using System.Collections.Generic;
using App.Commands;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;

namespace App.Achievements
{
	/// <summary>
	/// Reports the inventory's transactions (coins spent on items, gifts, repairs) to the game server and drops those
	/// that it took from the log.
	/// </summary>
	public class VirtualPurchaseTransfer : ServiceLocator
	{
		private Inventory inventory;

		private readonly List<Inventory.TransactionRecord> sent = new List<Inventory.TransactionRecord>();

		public override void OnEnter()
		{
			base.OnEnter();
			this.sent.Clear();
			this.inventory = Get<InAppManager>().GetInventory();
			if (this.inventory == null || this.inventory.GetTransactions().Count == 0)
			{
				this.NextState();
				return;
			}
			string edition = Get<TrackCatalog>().Edition.Id;
			InventoryRequest request = Get<InventoryRequest>();
			foreach (Inventory.TransactionRecord record in this.inventory.GetTransactions())
			{
				request.Send(new VirtualPurchaseRequest(request, edition, record));
				this.sent.Add(record);
			}
			this.PushState<InventoryRequest>();
		}

		public override void HandleMessage(GameMessage child)
		{
			base.HandleMessage(child);
			InventoryRequest request = child as InventoryRequest;
			if (request == null)
			{
				return;
			}
			if (request.HasConnectionError() || request.HasCommandError())
			{
				Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "transaction upload failed", null);
			}
			else
			{
				this.inventory.GetTransactions().RemoveAll(this.sent.Contains);
				this.inventory.Save();
			}
			this.sent.Clear();
			this.NextState();
		}
	}
}
