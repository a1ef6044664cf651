/*
 * Shows a sponsored-ski win message built from the StateGameRaceSponsoredSki layout and its
 * localized "Won" text, with BlocksInput set while it is open. The OK button moves on with
 * NextState.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
namespace App.Screens
{
    using App.Globals;
    using LightmapTransfer;

    public class SponsoredSkiWonState : ServiceLocator
    {
        public Button ButtonOk;
        public Text Text;

        public override void OnEnter()
        {
            base.OnEnter();
            this.BlocksInput = true;
            this.SetScreenState(GuiReader.LoadGui(this, "StateGameRaceSponsoredSki", null));
            this.Text.SetText(Localization.Get(this.Text.GetQualifiedId() + ".Won"));
            this.ButtonOk.OnClick = new System.Action<Button>(this.OnOkClicked);
        }

        private void OnOkClicked(Button n)
        {
            this.NextState();
        }
    }
}
