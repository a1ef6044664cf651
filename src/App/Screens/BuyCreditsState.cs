/*
 * Shows the buy-credits screen and, when the edition has in-app billing, offers a repair priced
 * from an inventory consumable plus a way into the shop. The repair button pushes
 * ShopConfirmState, and its confirmed reply comes back through HandleMessage, which repairs and
 * broadcasts a StateHolder naming this screen. The shop button broadcasts a ShopState.OpenRequest
 * with this screen as ReturnState. RaceFinishedState and RepairMenuState handle that request by
 * showing the shop and later returning here.
 */
using App.Achievements;
using App.Commands;
using App.Flow;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Screens
{
    public class BuyCreditsState : ServiceLocator
    {
        public Canvas CanvasRepair;
        public Canvas CanvasBuyCredits;
        public Button ButtonRepair;
        public Button ButtonShop;
        public Image ImageCoin;

        public Label LabelPrice;

        public override void HandleMessage(GameMessage message)
        {
            base.HandleMessage(message);
            // Only a confirmed ShopConfirmState triggers a repair; a declined one is ignored.
            if (message is ShopConfirmState)
            {
                var continuer = message as ShopConfirmState;
                if (continuer.IsConfirmed)
                {
                    Get<SkiEconomy>().Repair();
                    StateHolder holder = new StateHolder();
                    holder.CurrentState = this;
                    GameMessage.Broadcast(holder, true);
                }
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameRaceBuyCredits", null));

            XmlGameEdition edition = (XmlGameEdition)Get<TrackCatalog>().Edition;

            // Without in-app billing the buttons get no handlers and the price label is left as
            // loaded.
            if (edition.InAppBilling)
            {
                int price = Get<InAppManager>().GetInventory().GetConsumables().GetAmount("c");

                this.LabelPrice.SetText(Get<SkiEconomy>().QueryName(price, false));

                this.ButtonRepair.OnClick = this.ButtonRepair_Clicked;
                this.ButtonShop.OnClick = this.ButtonShop_Clicked;
                // The repair canvas is enabled only when the consumable amount is above zero. The
                // coin tint then follows the button's resulting state: full opacity when enabled,
                // 0.65 otherwise.
                this.CanvasRepair.SetEnabled(price > 0);

                this.ImageCoin.tintColor.a = (this.ButtonRepair.IsEffectivelyEnabled() ? 1.0f : 0.65f);
            }
        }

        private void OpenRepairConfirm()
        {
            // The item must be set before the push so the confirm screen knows what it is
            // confirming.
            Get<ShopConfirmState>().Item = SkiEconomy.RepairItem;
            PushState<ShopConfirmState>();
        }

        private void OpenShop()
        {
            ShopState.OpenRequest request = new ShopState.OpenRequest();
            request.ReturnState = this;
            GameMessage.Broadcast(request, true);
        }

        private void ButtonRepair_Clicked(Button button)
        {
            OpenRepairConfirm();
        }

        private void ButtonShop_Clicked(Button button)
        {
            OpenShop();
        }
    }
}
