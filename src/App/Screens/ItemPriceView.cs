namespace App.Screens
{
  using App.Achievements;
  using App.Registration;
  using App.Requests;
  using LightmapTransfer;
  using Magic.Gui.Unity.Controls;

  public class ItemPriceView : AchievementsScreen
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ItemPriceView"/> class.
    /// </summary>
    public ItemPriceView()
    {
    }

    /// <summary> The canvas price </summary>
    public Canvas CanvasPrice;

    /// <summary> The image coin </summary>
    public Image ImageCoin;

    /// <summary> The label price </summary>
    public Label LabelPrice;

    /// <summary>
    /// Setups the container
    /// </summary>
    /// <param name="mapping">The mapping</param>
    /// <param name="amount">The amount</param>
    /// <param name="isHighlighted">If set to <c>true</c> is highlighted</param>
    protected override void ShowItem(AchievementsScreen.AchievementItem mapping, int amount, bool isHighlighted = false)
    {
      base.ShowItem(mapping, amount, isHighlighted);

      this.UpdatePrice(mapping);
    }

    /// <summary>
    /// Setups the container
    /// </summary>
    /// <param name="mapping">The mapping</param>
    protected override void ShowCollectionDetail(AchievementsScreen.AchievementItem mapping)
    {
      base.ShowCollectionDetail(mapping);

      this.UpdatePrice(mapping);
    }

    /// <summary>
    /// Setups the container
    /// </summary>
    /// <param name="mapping">The mapping</param>
    private void UpdatePrice(AchievementsScreen.AchievementItem mapping)
    {
      int price = 0;
      bool duplicated = false;
      if (mapping.record is AchievementTournamentEntry)
      {
        AchievementTournamentEntry tournamentEntry = mapping.record as AchievementTournamentEntry;
        price = ServiceLocator.Get<SkiEconomy>().QueryIndex(tournamentEntry.id, tournamentEntry.Level != 54 ? tournamentEntry.Level : 40, tournamentEntry.WeatherId);
      }
      else if (mapping.record is AchievementTrackEntry)
      {
        price = ServiceLocator.Get<SkiEconomy>().QueryIndex(39, 0, -1);
      }
      else
      {
        price = ServiceLocator.Get<SkiEconomy>().QueryIndex(mapping.record.id, 0, -1);
      }

      duplicated = ServiceLocator.Get<AchievementManager>().HasAchievement(mapping.record);

      // Hide price if already owns
      this.CanvasPrice.isVisible = !this.isSelectedUnlocked && price > 0 && !duplicated;
      this.LabelPrice.SetText(ServiceLocator.Get<SkiEconomy>().QueryName(price, true));
    }
  }
}
