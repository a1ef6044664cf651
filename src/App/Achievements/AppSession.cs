using App.Commands;
using App.Flow;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.User;
using System.Linq;

namespace App.Achievements
{
	/// <summary>
	/// Starts the in-app session of an edition with in-app billing: a device not yet registered with the shop server
	/// uploads its economy's start inventory there and keeps the same counts on the device; a registered device, whose
	/// store each start empties (MagicGame.InitializeServices), gets its counts back from the server (getinventory); once the
	/// device is registered the economy is enabled (its inventory is then kept in step with the server), the session closes
	/// and the start goes on.
	/// </summary>
	public class AppSession : ServiceLocator
	{
		/// <summary>
		/// Registers again even if the device was registered (set after the economy was reset).
		/// </summary>
		public bool aHL;

		public override void OnEnter()
		{
			base.OnEnter();
			XmlUserConfig config = Get<UserConfigSection>().GetConfig();
			InventoryRequest request = Get<InventoryRequest>();
			if (config.ShopServerRegistered && !aHL)
			{
				request.Send(new GetInventoryRequest(request, Get<TrackCatalog>().Edition.Id));
			}
			else
			{
				request.Init(Get<SkiEconomy>().GetScene(), Get<TrackCatalog>().Edition.Id, false);
			}
			PushState<InventoryRequest>();
		}

		public override void HandleMessage(GameMessage message)
		{
			base.HandleMessage(message);
			InventoryRequest request = message as InventoryRequest;
			if (request == null)
			{
				return;
			}
			Inventory inventory = Get<InAppManager>().GetInventory();
			GetInventoryRequest stored = request.GetCommands<GetInventoryRequest>().FirstOrDefault();
			if (request.HasConnectionError() || request.HasCommandError())
			{
				Global.LogWarning(stored == null ? "shop server registration failed" : "shop server inventory not received", null);
			}
			else if (stored != null)
			{
				string rest;
				inventory.GetConsumables().MergeFrom(InventoryCounts.Parse(stored.Inventory, out rest));
				inventory.Save();
			}
			else
			{
				aHL = false;
				Get<UserConfigSection>().GetConfig().ShopServerRegistered = true;
				Get<UserConfigSection>().Save();
				inventory.GetConsumables().MergeFrom(Get<SkiEconomy>().GetScene());
				inventory.Save();
			}
			if (Get<UserConfigSection>().GetConfig().ShopServerRegistered)
			{
				Get<SkiEconomy>().SetEnabled(true);
			}
			NextState();
		}
	}
}
