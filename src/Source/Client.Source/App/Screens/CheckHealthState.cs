using AmbientAudio;
using App.Achievements;
using App.Controls;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;

namespace App.Screens
{
    public class CheckHealthState : ProfileSaver
    {
        public Button ButtonBack;

        public Button ButtonOkay;

        public Button ButtonShop;

        public Button ButtonRepair;

        public Label LabelPrice;

        public Text Text;

        public Text TextDontRepair;

        private bool isLowHealth;

        private SkiEconomy economy;

        private static Action<Button> shopClickHandler;

        protected override void CloseScreen()
        {
            if (GetOwner() is ServiceLocator)
            {
                (GetOwner() as ServiceLocator).ReplaceState<RaceStartMenuState>();
            }
        }

        public override void OnSaveCompleted(GameMessage message)
        {
            base.OnSaveCompleted(message);
            if (message is ShopConfirmState)
            {
                var continuer = message as ShopConfirmState;
                if (continuer.IsConfirmed())
                {
                    this.economy.Repair();
                    if (this.economy.IsHealthActive())
                    {
                        SkiSettings sponsorRepair = GetState<RaceTrackController>().GetSessionSettings();
                        sponsorRepair.Revision = GetState<SkiEconomy>().GetFrictionCost();
                        Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "1" + sponsorRepair.Revision, null);
                        GetState<RaceTrackController>().ApplySettings(sponsorRepair);
                    }
                    this.Leave();
                }
            }
        }

        public override void OnDisable()
        {
            GetState<MenuStack>().Pop(this);
            base.OnDisable();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            this.isLowHealth = true;
            this.CheckResult = true;

            this.economy = GetState<SkiEconomy>();

            if (!this.economy.IsHealthActive() || GetState<RaceTrackController>().IsActiveState())
            {
                this.Leave();
                return;
            }

            int healthRequired = this.economy.GetHealthThreshold();

            int currentHealth = this.economy.GetCurrentHealth();

            if (!this.economy.CanAffordCrash())
            {
                this.isLowHealth = false;
            }
            else if (currentHealth < healthRequired)
            {
                this.isLowHealth = true;
            }
            else
            {
                this.Leave();
                return;
            }
            ShowScreen();
        }

        private void StartRepair()
        {
            if (this.economy.CanRepairFully())
            {
                GetState<ShopConfirmState>().Item = SkiEconomy.RepairItem;
                OpenState<ShopConfirmState>();
            }
            else
            {
                this.CloseScreen();
                GetState<StartMenuScreen>().Refresh();
            }
        }

        private void ShowScreen()
        {
            GetState<MenuStack>().Push(this);

            Register((ScreenState)GuiReader.LoadGui(this, "StateGameRaceCheckHealth", null));

            OpenState<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Wait);

            if (this.isLowHealth)
            {
                this.Text.SetText(Localization.Get(this.Text.GetQualifiedId() + ".LowHealth"));
            }
            else
            {
                this.Text.SetText(Localization.Get(this.Text.GetQualifiedId() + ".NoHealth"));
            }

            this.LabelPrice.SetText(this.economy.QueryName(this.economy.GetRepairCost(), false));
            this.ButtonBack.OnClick = ButtonBack_Clicked;
            this.ButtonOkay.OnClick = ButtonOkay_Clicked;

            this.ButtonOkay.isVisible = this.isLowHealth;
            this.TextDontRepair.isVisible = this.isLowHealth;

            this.ButtonRepair.OnClick = ButtonRepair_Clicked;

            this.ButtonShop.OnClick = (CheckHealthState.shopClickHandler ?? (CheckHealthState.shopClickHandler = ButtonShop_Clicked));
        }

        private void ButtonBack_Clicked(Button button)
        {
            CloseScreen();
        }

        private void ButtonOkay_Clicked(Button button)
        {
            Leave();
        }

        private void ButtonRepair_Clicked(Button button)
        {
            StartRepair();
        }

        private static void ButtonShop_Clicked(Button button)
        {
            GameMessage.Send(new ShopState.OpenRequest(), true);
        }
    }
}
