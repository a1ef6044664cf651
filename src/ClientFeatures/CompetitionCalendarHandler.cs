/*
 * On entry, requests the competition calendar for the catalog's current edition. When the reply
 * carries an edition, records elapsed time and calendar data and updates the track activation
 * config. Every response path ends in OnFinish.
 */
using App.Achievements;
using App.Flow;
using App.Globals;
using App.Requests;
using Client.Network;
using Geometry;
using LightmapTransfer;

namespace ClientFeatures
{
	public class CompetitionCalendarHandler : CommandHandlerBase
	{
		protected override void HandleResponse(ClientCommand command)
		{
			GetCompetitionCalendarCommand calendarCommand = command as GetCompetitionCalendarCommand;
			if (calendarCommand == null)
			{
				// A reply of another type is reported, and the handler still calls OnFinish.
				Global.Fail("expected CommandGetCompetitionCalendar, received " + command);
				this.OnFinish();
				return;
			}
			if (calendarCommand.Edition != null)
			{
				// Ticks are 100 ns, so dividing by 10000 gives milliseconds: a gap of 25,000,000
				// ticks yields 2500 ms.
				long elapsed = (System.DateTime.Now.Ticks - calendarCommand.EditionDate.Ticks) / 10000L;
				TrackActivationResult activation = ServiceLocator.Get<TrackActivationResult>();
				activation.ElapsedMilliseconds = elapsed;
				UserConfigSection config = ServiceLocator.Get<UserConfigSection>();
				config.GetConfig().TrackActivation.UpdateXml(calendarCommand.Edition);
				activation.SecondsSinceCalendar = calendarCommand.Value;
				activation.CalendarTime = calendarCommand.EditionDate;
				ServiceLocator.Get<SkiEconomy>().SetServerTimeDiff(elapsed);
			}
			this.OnFinish();
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			TrackCatalog catalog = ServiceLocator.Get<TrackCatalog>();
			string userId = catalog.Edition.Id;
			GetCompetitionCalendarCommand request = new GetCompetitionCalendarCommand(null, userId);
			this.AddCommand(request);
			this.Run();
		}
	}
}
