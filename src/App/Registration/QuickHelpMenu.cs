/*
 * Modal help screen. It loads its own layout, registers on the MenuStack and shows text picked by
 * the type name of its parent node. OK leaves the state.
 */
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

    public override void OnExit()
    {
      Get<MenuStack>().Pop(this);
      base.OnExit();
    }

    public override void OnEnter()
    {
      this.BlocksInput = true;
      Get<MenuStack>().Push(this);
      this.SetScreenState((ScreenState) GuiReader.LoadGui((ServiceLocator) this, "StateMenuQuickHelp", (System.Collections.Generic.List<string>) null));
      this.ButtonOk.OnClick = new System.Action<Button>(this.OnOkClick);
      // The key is Text's qualified id plus "." plus the parent node's type name, so each calling
      // state needs its own localization entry.
      this.Text.SetText(Localization.Get(this.Text.GetQualifiedId() + "." + ((GameMessage) this).GetParentNode().GetType().Name));
    }

    private void OnOkClick(Button m)
    {
      this.NextState();
    }
  }
}
