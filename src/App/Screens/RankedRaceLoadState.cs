/*
 * In the in-app billing edition, adds a best-rank request to the race data sent at load. When that
 * request completes, sponsor status is updated and the resulting popup flags are passed to the
 * race finished state.
 */
namespace App.Screens
{
    using AmbientAudio;
    using Configuration;
    using Geometry;
    using LightmapTransfer;

    public class RankedRaceLoadState : RaceLoadState
    {
        protected override void SendRaceData()
        {
            base.SendRaceData();
            XmlGameEdition freeEdition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
            if (freeEdition.InAppBilling)
            {
                ServiceLocator.Get<App.Flow.StateNetworkTransfer>().EnqueueCommand(new App.Requests.GetBestRankCommand(null));
            }
        }

        public override void HandleMessage(GameMessage n)
        {
            App.Flow.StateNetworkTransfer reqResponse = n as App.Flow.StateNetworkTransfer;
            if ((reqResponse != null) && !reqResponse.IsTransferring)
            {
                App.Requests.GetBestRankCommand rankCommand = reqResponse.FindCommand<App.Requests.GetBestRankCommand>();
                if (rankCommand != null)
                {
                    RaceFinishedState state = ServiceLocator.Get<RaceFinishedState>();
                    bool showSecondaryPopup;
                    bool showLostMessage;
                    // The rank updates sponsor status, which reports whether a secondary popup and
                    // a lost message should be shown. Both flags are stored on the finished state
                    // before the base class handles the message.
                    ServiceLocator.Get<App.Achievements.SkiEconomy>().UpdateSponsorStatus(rankCommand.Rank, out showSecondaryPopup, out showLostMessage);
                    state.ShowSecondaryPopup = showSecondaryPopup;
                    state.ShowLostMessage = showLostMessage;
                }
            }
            base.HandleMessage(n);
        }
    }
}
