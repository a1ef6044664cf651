/*
 * Shows the skis' health as a bar with a threshold marker, together with the repair price and the
 * time still needed, and offers repair and shop buttons. OnUpdate recomputes every label, colour
 * and width from SkiEconomy on each frame. OnLayoutChanged measures the bar once layout is known
 * and places the threshold marker. The repair button either opens a confirmation dialog, whose
 * confirmed result HandleMessage applies, or routes to credits or race setup through whichever
 * host menu is active. The shop button is routed through the active host in the same way.
 */
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
namespace App.Screens
{
    using App.Achievements;
    using AssetStreaming;
    using App.Globals;
    using Configuration;
    using LightmapTransfer;
    using Geometry;

    public class RaceRepairState : ServiceLocator
    {
        public Button ButtonRepair;
        public Button ButtonShop;
        public Canvas CanvasContent;
        public Canvas CanvasHealthBar;
        public Canvas CanvasRepair;
        public Image ImageCoin;
        public Image ImageFill;
        public Image ImageSki;
        public Image ImageStatus;
        public Image ImageTreshold;
        public Label LabelColor0;
        public Label LabelColor10;
        public Label LabelColor100;
        public Label LabelMessage;
        public Label LabelPrice;
        public Label LabelTime;
        private SkiEconomy economy;
        /// <summary>
        /// Full width of the fill image, measured in OnLayoutChanged. OnUpdate scales it by health,
        /// so the bar stays at width 0 until the first layout.
        /// </summary>
        private float fillWidth;

        public override void OnExit()
        {
            Scheduler.Cancel();
            base.OnExit();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            this.SetScreenState(GuiReader.LoadGui(this, "StateGameRaceRepair", null));
            this.GetScreenState().LayoutChanged = new Action(this.OnLayoutChanged);
            this.economy = ServiceLocator.Get<SkiEconomy>();
            this.ButtonRepair.OnClick = new Action<Button>(this.OnRepairClicked);
            this.ButtonShop.OnClick = new Action<Button>(this.OnShopClicked);
            // The three colour labels are never shown; OnUpdate only reads their text colours to
            // tint the fill bar.
            this.LabelColor0.isVisible = this.LabelColor10.isVisible = this.LabelColor100.isVisible = false;
            string ski = this.GetSkiName();
            // The ski image path is built from GetSkiName, for example "Gui/Textures/Ski_s2.png".
            this.ImageSki.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Ski_" + ski + ".png") as UnityEngine.Texture2D);
        }

        public override void HandleMessage(GameMessage n)
        {
            base.HandleMessage(n);
            if (n is ShopConfirmState)
            {
                ShopConfirmState s = n as ShopConfirmState;
                // Only a confirmed dialog repairs; a declined one leaves health unchanged.
                if (s.IsConfirmed)
                {
                    this.economy.Repair();
                }
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            int num = this.economy.GetRepairCost();
            int num2 = this.economy.GetCurrentHealth();
            int num3 = this.economy.GetHealthThreshold();
            int num4 = this.economy.GetMaxHealth();
            this.LabelPrice.SetText(this.economy.QueryName(num, false));
            // Repair is enabled only while it costs something. The coin is dimmed to 0.65 alpha
            // when the repair canvas is not effectively enabled.
            this.CanvasRepair.SetEnabled(num > 0);
            this.ImageCoin.tintColor.a = !this.CanvasRepair.IsEffectivelyEnabled() ? 0.65f : 1f;
            this.LabelTime.isVisible = num2 < num4;
            // Full health shows Repaired. If a crash cannot be afforded, CantStart is shown with
            // the time to repair one crash's worth of health. Otherwise the message is Repairing
            // above the threshold or Performance at or below it.
            if (num2 == num4)
            {
                this.LabelMessage.SetText(Localization.GetOrDefault(this.LabelMessage.GetQualifiedId() + ".Repaired", string.Empty));
            }
            else if (!this.economy.CanAffordCrash())
            {
                this.LabelMessage.SetText(Localization.GetOrDefault(this.LabelMessage.GetQualifiedId() + ".CantStart", string.Empty));
                float seconds = this.economy.GetRepairSeconds(this.economy.GetHealthPerCrash());
                this.LabelTime.SetText(this.FormatDuration((int) seconds));
            }
            else
            {
                this.LabelMessage.SetText(Localization.GetOrDefault(this.LabelMessage.GetQualifiedId() + ((num2 > num3) ? ".Repairing" : ".Performance"), string.Empty));
                // At or below the threshold the countdown runs to the threshold; above it, the
                // countdown runs to full health.
                float num7 = this.economy.GetRepairSeconds((num2 <= num3) ? num3 : num4);
                this.LabelTime.SetText(this.FormatDuration((int) num7));
            }
            // The bar fill is proportional to health. For example, 40 of 100 with a fillWidth of
            // 200 gives a width of 80.
            float num6 = ((float) num2) / ((float) num4);
            this.ImageFill.SetWidthValue(this.fillWidth * num6);
            if (num2 <= num3)
            {
                // The texture is swapped only when the current one has a different name, so it is
                // not reloaded every frame.
                if ((this.ImageStatus.GetBottom() != null) && (this.ImageStatus.GetBottom().name != "RepairBarWarning"))
                {
                    this.ImageStatus.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/RepairBarWarning.png") as UnityEngine.Texture2D);
                }
                // Below the threshold the tint blends from LabelColor0's colour to LabelColor10's
                // colour by health over threshold. For example, health 15 with threshold 30 gives
                // t = 0.5.
                float t = ((float) num2) / ((float) num3);
                this.ImageFill.tintColor = UnityEngine.Color.Lerp(this.LabelColor0.GetTextColor(), this.LabelColor10.GetTextColor(), t);
            }
            else
            {
                if ((this.ImageStatus.GetBottom() != null) && (this.ImageStatus.GetBottom().name != "RepairBarOk"))
                {
                    this.ImageStatus.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/RepairBarOk.png") as UnityEngine.Texture2D);
                }
                this.ImageFill.tintColor = this.LabelColor100.GetTextColor();
            }
        }

        private string GetSkiName()
        {
            Inventory s = ServiceLocator.Get<Game>().IabManager.GetInventory();
            // Owning any "ss" wins over every other ski. Otherwise the top owned ski of "s1", "s2"
            // and "s3" is picked, falling back to "default". Example: owning "s1" and "s3" yields
            // "s3", because "s1" has a higher ski owned and "s2" is not owned.
            if (s.GetConsumables().GetAmount("ss") > 0)
            {
                return "ss";
            }
            if (this.IsTopOwnedSki("s1"))
            {
                return "s1";
            }
            if (this.IsTopOwnedSki("s2"))
            {
                return "s2";
            }
            if (this.IsTopOwnedSki("s3"))
            {
                return "s3";
            }
            return "default";
        }

        /// <summary>
        /// Ranks the skis s1 &lt; s2 &lt; s3: "s1" is outranked by owning "s2" or "s3", and "s2" by
        /// owning "s3". Any other name is never outranked.
        /// </summary>
        private bool HasHigherSki(string n)
        {
            Inventory t = ServiceLocator.Get<Game>().IabManager.GetInventory();
            if (n == "s1")
            {
                return (t.GetConsumables().GetAmount("s2") > 0) || (t.GetConsumables().GetAmount("s3") > 0);
            }
            return ((n == "s2") && (t.GetConsumables().GetAmount("s3") > 0));
        }

        private bool IsTopOwnedSki(string n)
        {
            Inventory s = ServiceLocator.Get<Game>().IabManager.GetInventory();
            bool flag = s.GetConsumables().GetAmount(n) > 0;
            bool flag2 = this.HasHigherSki(n);
            return (flag && !flag2);
        }

        private void OnLayoutChanged()
        {
            this.fillWidth = this.ImageFill.GetBounds().width;
            float t = ((float) this.economy.GetHealthThreshold()) / ((float) this.economy.GetMaxHealth());
            // The threshold marker sits at the bar's x plus its width times threshold over max.
            // For example, x 10, width 200 and threshold 25 of 100 give 60.
            this.ImageTreshold.SetX(this.ImageFill.GetBounds().x + (this.ImageFill.GetBounds().width * t));
            int num = this.economy.GetCurrentHealth();
            int num2 = this.economy.GetMaxHealth();
            float num3 = ((float) num) / ((float) num2);
            // The fill is also set here so that it is correct before the next OnUpdate.
            this.ImageFill.SetWidthValue(this.fillWidth * num3);
        }

        private string FormatDuration(int n)
        {
            // Splits seconds into hours, minutes and seconds, zero-padding only minutes and
            // seconds; for example, 3725 becomes "1:02:05".
            int num = n / 0xe10;
            n %= 0xe10;
            int num2 = n / 60;
            n %= 60;
            return (num + ":" + num2.ToString("00") + ":" + n.ToString("00"));
        }

        private void OpenShop()
        {
            // The shop opens through the first active host among the start, repair menu and race
            // finished states, with this screen as the return state and unowned items first. If
            // none of them is active, nothing happens.
            if (ServiceLocator.Get<RaceStartState>().IsActive())
            {
                ServiceLocator.Get<RaceStartState>().OpenRaceWithState(this, true);
            }
            else if (ServiceLocator.Get<RepairMenuState>().IsActive())
            {
                ServiceLocator.Get<RepairMenuState>().OpenRaceWithState(this, true);
            }
            else if (ServiceLocator.Get<RaceFinishedState>().IsActive())
            {
                ServiceLocator.Get<RaceFinishedState>().OpenRaceWithState(this, true);
            }
        }

        private void StartRepair()
        {
            // An affordable full repair asks for confirmation first. Otherwise the active host is
            // asked to show credits or race setup, and nothing happens if no host is active.
            if (ServiceLocator.Get<SkiEconomy>().CanRepairFully())
            {
                ServiceLocator.Get<ShopConfirmState>().Item = SkiEconomy.RepairItem;
                this.PushState<ShopConfirmState>();
            }
            else if (ServiceLocator.Get<RaceStartState>().IsActive())
            {
                ServiceLocator.Get<RaceStartState>().OpenBuyCredits();
            }
            else if (ServiceLocator.Get<RepairMenuState>().IsActive())
            {
                ServiceLocator.Get<RepairMenuState>().OpenRaceSetup();
            }
            else if (ServiceLocator.Get<RaceFinishedState>().IsActive())
            {
                ServiceLocator.Get<RaceFinishedState>().OpenRaceSetup();
            }
        }

        private void OnRepairClicked(Button n)
        {
            this.StartRepair();
        }

        private void OnShopClicked(Button n)
        {
            this.OpenShop();
        }
    }
}
