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
            if (message is ShopConfirmState)
            {
                var continuer = message as ShopConfirmState;
                if (continuer.IsConfirmed())
                {
                    GetState<SkiEconomy>().Repair();
                    StateHolder holder = new StateHolder();
                    holder.CurrentState = this;
                    GameMessage.Send(holder, true);
                }
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.Register((ScreenState)GuiReader.LoadGui(this, "StateGameRaceBuyCredits", null));

            XmlGameEdition edition = (XmlGameEdition)GetState<TrackCatalog>().CurrentEdition;

            if (edition.InAppBilling)
            {
                int price = GetState<InAppManager>().GetInventory().GetWallet().GetCount("c");

                this.LabelPrice.SetText(GetState<SkiEconomy>().QueryName(price, false));

                this.ButtonRepair.OnClick = this.ButtonRepair_Clicked;
                this.ButtonShop.OnClick = this.ButtonShop_Clicked;
                this.CanvasRepair.SetEnabled(price > 0);

                this.ImageCoin.tintColor.a = (this.ButtonRepair.IsEffectivelyEnabled() ? 1.0f : 0.65f);
            }
        }

        private void OpenRepairConfirm()
        {
            GetState<ShopConfirmState>().Item = SkiEconomy.RepairItem;
            OpenState<ShopConfirmState>();
        }

        private void OpenShop()
        {
            ShopState.OpenRequest request = new ShopState.OpenRequest();
            request.ReturnState = this;
            GameMessage.Send(request, true);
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
