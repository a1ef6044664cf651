using App.Commands;
using App.Flow;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Game.Common.User;

namespace App.Achievements
{
	/// <summary>
	/// Starts the in-app session of an edition with in-app billing: a device not yet registered with the shop server
	/// uploads its economy's start inventory there and keeps the same counts on the device; once the device is registered
	/// the economy is enabled (its inventory is then kept in step with the server), the session closes and the start goes on.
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
			if (config.ShopServerRegistered && !aHL)
			{
				Get<SkiEconomy>().SetEnabled(true);
				NextState();
				return;
			}
			InventoryRequest request = Get<InventoryRequest>();
			request.Init(Get<SkiEconomy>().GetScene(), Get<TrackCatalog>().Edition.Id, false);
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
			if (!request.HasConnectionError() && !request.HasCommandError())
			{
				aHL = false;
				Get<UserConfigSection>().GetConfig().ShopServerRegistered = true;
				Get<UserConfigSection>().Save();
				Inventory inventory = Get<InAppManager>().GetInventory();
				inventory.GetConsumables().MergeFrom(Get<SkiEconomy>().GetScene());
				inventory.Save();
				Get<SkiEconomy>().SetEnabled(true);
			}
			else
			{
				Global.LogWarning("shop server registration failed", null);
			}
			NextState();
		}
	}
}
