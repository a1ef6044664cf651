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
		protected override void Process(ClientCommand command)
		{
			GetCompetitionCalendarCommand calendarCommand = command as GetCompetitionCalendarCommand;
			if (calendarCommand == null)
			{
				Global.Fail("expected CommandGetCompetitionCalendar, received " + command);
				this.ab();
				return;
			}
			if (calendarCommand.Edition != null)
			{
				long elapsed = (System.DateTime.Now.Ticks - calendarCommand.EditionDate.Ticks) / 10000L;
				TrackActivationResult activation = ServiceLocator.am<TrackActivationResult>();
				activation.ElapsedMilliseconds = elapsed;
				UserConfigSection config = ServiceLocator.am<UserConfigSection>();
				config.aC().TrackActivation.UpdateXml(calendarCommand.Edition);
				activation.SecondsSinceCalendar = calendarCommand.Value;
				activation.CalendarTime = calendarCommand.EditionDate;
				ServiceLocator.am<SkiEconomy>().SetServerTimeDiff(elapsed);
			}
			this.ab();
		}
		
		public override void Setup()
		{
			base.Setup();
			TrackCatalog catalog = ServiceLocator.am<TrackCatalog>();
			string userId = catalog.aHw.Id;
			GetCompetitionCalendarCommand request = new GetCompetitionCalendarCommand(null, userId);
			this.a(request);
			this.ae();
		}
	}
}
