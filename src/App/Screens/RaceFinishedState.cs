/*
 * Race-finished screen that adds controls and repair entries, a health header, gift notifications
 * and extra pending popups on top of RaceFinishedScreen. Sub-screens such as repair, buy credits,
 * shop and controls open through ShowSubScreen, which records the screen being left as returnState
 * and sets the header page. OnBackRequested walks back from there: buy credits returns to repair,
 * and the shop returns to repair when a full repair is affordable. Otherwise the shop returns to
 * the recorded screen, or closes if there is none. Shop open requests broadcast by sub-screens
 * arrive in HandleEvent and reopen the shop with their ReturnState.
 */
using AmbientAudio;
using App.Achievements;
using App.Flow;
using App.Globals;
using Configuration;
using Geometry;
using LightmapTransfer;
using Magic.Gui.Unity.Controls;
using System;

namespace App.Screens
{
    public class RaceFinishedState : RaceFinishedScreen
    {
        public Button ButtonControls;

        public Button ButtonRepair;
        public bool ShowLostMessage;

        public bool ShowSecondaryPopup;

        /// <summary>
        /// Where the shop returns to. ShowSubScreen sets it to the screen being left, and
        /// OpenRaceWithState overrides it.
        /// </summary>
        private ServiceLocator returnState;
        /// <summary>
        /// Cached so the predicate delegate is created only once.
        /// </summary>
        private static Predicate<GameMessage> popupPredicate;

        protected override void ShowSubScreen(ServiceLocator next)
        {
            this.returnState = this.currentSubScreen;
            // Purchase-related sub-screens put the header on its Wait page; all others use Wallet.
            if (next is RaceRepairState || next is ShopState || next is BuyCreditsState)
            {
                Get<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Wait);
            }
            else
            {
                Get<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Wallet);
            }
            base.ShowSubScreen(next);
        }

        protected override void OnBackRequested()
        {
            if (this.currentSubScreen is BuyCreditsState)
            {
                this.ShowSubScreen(Get<RaceRepairState>());
            }
            else if (this.currentSubScreen is ShopState)
            {
                // An affordable full repair overrides the recorded screen and sends the player
                // back to repair.
                if (Get<SkiEconomy>().CanRepairFully())
                {
                    this.returnState = Get<RaceRepairState>();
                }
                if (this.returnState != null)
                {
                    this.ShowSubScreen(this.returnState);
                }
                else
                {
                    this.CloseSubScreen();
                }
            }
            else
            {
                base.OnBackRequested();
            }
            // Once the main content is visible again, the header returns to its Wallet page.
            if (this.CanvasContent != null && this.CanvasContent.isVisible)
            {
                Get<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Wallet);
            }
        }

        protected override void HandleButton(Button button)
        {
            // The base handling runs first; then the two buttons added here open their
            // sub-screens.
            base.HandleButton(button);
            if (button == this.ButtonControls)
            {
                this.ShowSubScreen(Get<ControlsState>());
            }
            else if (button == this.ButtonRepair)
            {
                this.ShowSubScreen(Get<RaceRepairState>());
            }
        }

        protected override bool HasPopupMessage()
        {
            if (RaceFinishedState.popupPredicate == null)
            {
                RaceFinishedState.popupPredicate = new Predicate<GameMessage>(IsPopupState);
            }
            // A SponsoredSkiWonState ancestor counts as a pending popup, in addition to the base's
            // own checks.
            return this.FindAncestor(RaceFinishedState.popupPredicate) != null || base.HasPopupMessage();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.PushState<HealthDisplayState>().ShowPage(HealthDisplayState.DisplayPage.Wallet);
            RaceTrackController race = Get<RaceTrackController>();
            XmlGameEdition edition = (XmlGameEdition)Get<TrackCatalog>().Edition;
            this.ButtonControls.OnClick = new Action<Button>(this.ButtonControls_Clicked);
            this.ButtonControls.SetEnabled(race.Camera() != null);
            this.ButtonRepair.OnClick = new Action<Button>(this.ButtonRepair_Clicked);
            this.ButtonRepair.isVisible = edition.InAppBilling;
            // Gifts are claimed only when the race is not active, and a count of zero queues
            // nothing.
            if (!race.IsActiveState())
            {
                int gifts = Get<SkiEconomy>().ClaimGift();
                if (gifts > 0)
                {
                    NotificationPopup.Notification notification = new NotificationPopup.Notification();
                    notification.Title = Localization.Get("StateNotificationPopup.LabelTitle.GiftRaceFinished");
                    // The count replaces the %x% placeholder; for example, 3 gifts put 3 into the
                    // title.
                    notification.Title = notification.Title.Replace("%x%", gifts.ToString());
                    notification.Description = Localization.Get("StateNotificationPopup.TextDesc.GiftRaceFinished");
                    notification.IconPath = Localization.Get("StateNotificationPopup.IconPath.GiftRaceFinished");
                    Get<NotificationPopup>().QueueNotification(notification);
                }
            }
        }

        public override void HandleEvent(object value, ref bool handled)
        {
            base.HandleEvent(value, ref handled);
            if (value is ShopState.OpenRequest)
            {
                ShopState.OpenRequest request = value as ShopState.OpenRequest;
                OpenRaceWithState(request.ReturnState, false);
            }
        }

        protected override bool TryShowPendingMessage()
        {
            // The lost message takes priority. Each flag is cleared once its message is shown, so
            // each appears a single time.
            if (this.ShowLostMessage)
            {
                ShowBonusMessage(Localization.Get("StateGameRaceSponsoredSki.Text.Lost"));
                this.ShowLostMessage = false;
                return true;
            }
            if (this.ShowSecondaryPopup)
            {
                PushState<SponsoredSkiWonState>();
                this.ShowSecondaryPopup = false;
                return true;
            }
            return base.TryShowPendingMessage();
        }

        public void OpenRaceSetup()
        {
            ShowSubScreen(Get<BuyCreditsState>());
        }

        public void OpenRaceWithState(ServiceLocator continuer, bool receptive)
        {
            if (CanvasContent != null)
            {
                CanvasContent.isVisible = false;
            }
            // The shop's close callback routes back through OnBackRequested.
            Get<ShopState>().CloseCallback = new Action(this.OnShopClosed);
            Get<ShopState>().ShowUnownedFirst = receptive;
            ShowSubScreen(Get<ShopState>());
            // Assigned after ShowSubScreen because ShowSubScreen overwrites returnState with the
            // screen being left.
            this.returnState = continuer;
        }

        private void OnShopClosed()
        {
            this.OnBackRequested();
        }

        private static bool IsPopupState(GameMessage message)
        {
            return message is SponsoredSkiWonState;
        }

        private void ButtonControls_Clicked(Button button)
        {
            RaceControlsClickContext context = new RaceControlsClickContext();
            context.Button = button;
            context.Owner = this;
            // The click is handled later through DeferredExecutor; the context object carries the
            // button and the owner to HandleButton.
            DeferredExecutor.Run(this, new Action(context.Invoke));
        }

        private void ButtonRepair_Clicked(Button button)
        {
            this.HandleButton(button);
        }

        private sealed class RaceControlsClickContext
        {
            internal Button Button;
            internal RaceFinishedState Owner;

            internal void Invoke()
            {
                this.Owner.HandleButton(this.Button);
            }
        }
    }
}
