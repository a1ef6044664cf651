using App.Commands;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;

namespace App.Achievements
{
	/// <summary>
	/// Uploads the device's inventory counts to the game server when they changed since the last upload.
	/// </summary>
	public class InventoryTransfer : ServiceLocator
	{
		private Inventory inventory;

		public override void OnEnter()
		{
			base.OnEnter();
			this.inventory = Get<InAppManager>().GetInventory();
			if (this.inventory == null || !this.inventory.IsDirty)
			{
				this.NextState();
				return;
			}
			InventoryRequest request = Get<InventoryRequest>();
			request.Init(this.inventory.GetConsumables(), Get<TrackCatalog>().Edition.Id, false);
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
				Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "inventory upload failed", null);
			}
			else
			{
				this.inventory.IsDirty = false;
				this.inventory.Save();
			}
			this.NextState();
		}
	}
}
