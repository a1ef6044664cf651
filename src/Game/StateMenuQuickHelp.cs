namespace App.Registration
{
  using App.Globals;
  using Configuration;
  using Geometry;
  using LightmapTransfer;
  using Magic.Gui.Unity.Controls;
  using Magic.Gui.Unity.Reader;

  public class QuickHelpMenu : ServiceLocator
  {
    public Button ButtonOk;

    public Text Text;

    public QuickHelpMenu()
    {
    }

    public override void OnHide()
    {
      am<MenuStack>().Pop(this);
      base.OnHide();
    }

    public override void OnShow()
    {
      this.abu = true;
      am<MenuStack>().Push(this);
      this.a((ScreenState) GuiReader.LoadGui((ServiceLocator) this, "StateMenuQuickHelp", (System.Collections.Generic.List<string>) null));
      this.ButtonOk.OnClick = new System.Action<Button>(this.OnOkClick);
      this.Text.SetText(Localization.b(((Control) this.Text).GetQualifiedId() + "." + ((GameMessage) this).aa().GetType().Name));
    }

    private void OnOkClick(Button m)
    {
      this.aR();
    }
  }
}
