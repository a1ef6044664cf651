/*
 * Modal list for picking a country. It loads its own layout, registers itself on the MenuStack and
 * builds a two-column grid of buttons from Countries, which the caller must assign before pushing
 * this state. A click reads the button's numeric id and passes it to the RegistrationMenu service
 * through CycleCountry, so the index refers to the caller's list order, and then leaves the state.
 * An optional vertical inertial swipe scrolls the grid and is re-activated whenever the layout
 * changes.
 */
namespace App.Registration
{
  using App.Globals;
  using Client.Network;
  using Geometry;
  using LightmapTransfer;
  using Magic.Gui.Unity.Controls;
  using Magic.Gui.Unity.Reader;
  using System.Collections.Generic;

  public class CountrySelectMenu : ServiceLocator
  {
    public Button ButtonClose;

    public Button ButtonCountry;

    public List<KeyValuePair<string, string>> Countries;

    public Canvas CanvasScroll;

    public Canvas CanvasContent;

    private InertialSwipe swipe;

    public CountrySelectMenu()
    {
    }

    public override void OnExit()
    {
      // Pops the entry that OnEnter pushed, keeping the MenuStack balanced.
      Get<MenuStack>().Pop(this);
      base.OnExit();
    }

    public override void OnEnter()
    {
      this.BlocksInput = true;
      // Loads the "StateMenuSelCountry" layout and binds its controls to this object's public
      // fields, such as ButtonCountry and CanvasScroll.
      this.SetScreenState((ScreenState) GuiReader.LoadGui((ServiceLocator) this, "StateMenuSelCountry", (List<string>) null));
      ((Control) (object) this.GetScreenState()).LayoutChanged = new System.Action(this.OnLayoutChanged);
      Get<MenuStack>().Push(this);
      if (this.CanvasScroll != null)
      {
        // The swipe is created only when the layout has a scroll canvas, which is why OnUpdate and
        // OnLayoutChanged check it for null.
        this.swipe = new InertialSwipe(this.CanvasScroll, SwipeBase.SwipeAxis.Vertical);
      }
      this.ButtonClose.OnClick = new System.Action<Button>(this.OnCloseClick);
      this.BuildCountryButtons();
    }

    public override void OnUpdate()
    {
      base.OnUpdate();
      // Swiping is processed only while the content is shown and no transition runs.
      if (this.swipe != null && this.CanvasContent != null && this.CanvasContent.isVisible && !this.IsTransitioning())
      {
        this.swipe.Update();
      }
    }

    private void OnLayoutChanged()
    {
      if (this.swipe != null)
      {
        this.swipe.Activate();
      }
    }

    private void OnCountryClick(object m)
    {
      // Strips the prefix from the id given in BuildCountryButtons, so "Button7" yields 7, the
      // index into Countries.
      ServiceLocator.Get<RegistrationMenu>().CycleCountry(System.Convert.ToInt32(((Button) m).GetId().Replace("Button", string.Empty)));
      this.NextState();
    }

    private void BuildCountryButtons()
    {
      this.ButtonCountry.OnClick = new System.Action<Button>(this.OnCountryClick);
      float num = 1f;
      float num2 = 1f;
      float? nullable = this.ButtonCountry.GetTop();
      // Entry 0 reuses the template, so clones start at 1. Odd indices go one width plus 1 to the
      // right on the current row. Even indices first move the row down by one height plus 1.
      // Result: 1 sits right of 0, 2 starts row two, 3 sits right of 2.
      for (int i = 1; i < this.Countries.Count; i++)
      {
        Button clone = this.ButtonCountry.Clone(false) as Button;
        if (clone != null)
        {
          clone.SetId("Button" + i);
          clone.SetText(this.Countries[i].Value);
          if (i % 2 != 0)
          {
            Button button3 = clone;
            float? nullable2 = this.ButtonCountry.GetLeft();
            float? nullable3 = this.ButtonCountry.GetWidth();
            button3.SetLeft(nullable2 + nullable3 + num);
          }
          else
          {
            nullable = nullable + this.ButtonCountry.GetHeight() + num2;
          }
          clone.SetTop(nullable);
          this.ButtonCountry.GetParent().AddChild(clone);
        }
      }
      // The template is labelled last as entry 0, keeping the top-left cell.
      this.ButtonCountry.SetId("Button" + 0);
      this.ButtonCountry.SetText(this.Countries[0].Value);
    }

    private void OnCloseClick(Button m)
    {
      this.NextState();
    }
  }
}
