/*
 * Decides what a crash or a missed flag costs in a race. Create picks the rules class from the
 * game mode, and the reporter used for disqualification is fetched once from the service locator
 * in the constructor.
 */
using Magic.Game.Common.User;
using UnityEngine;
namespace App.Replay
{
	public class RaceRules
	{
		protected Magic.Game.Common.User.RaceType RaceKind;
		
		protected AmbientAudio.RaceReporter Reporter;
		
		public RaceRules(Magic.Game.Common.User.RaceType raceKind)
		{
			RaceKind = raceKind;
			Reporter = LightmapTransfer.ServiceLocator.Get<AmbientAudio.RaceReporter>();
		}
		
		public static App.Replay.RaceRules Create(Magic.Game.Common.User.GameMode gameMode, Magic.Game.Common.User.RaceType raceKind)
		{
			if (gameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
			{
				return new App.Replay.MiniModeRules(raceKind);
			}
			return new App.Replay.RaceRules(raceKind);
		}
		
		public virtual void ReportCrash()
		{
			// Damage is applied only when the track controller is not active and the disqualified
			// screen is not active; the disqualify step below runs either way.
			if (!LightmapTransfer.ServiceLocator.Get<AmbientAudio.RaceTrackController>().IsActiveState() && !LightmapTransfer.ServiceLocator.Get<AmbientAudio.DisqualifiedScreen>().IsActive())
			{
				LightmapTransfer.ServiceLocator.Get<App.Achievements.SkiEconomy>().ApplyDamage();
			}
			// Only qualifying and tournament races disqualify; every other race type carries on
			// after a crash.
			bool flag = RaceKind == Magic.Game.Common.User.RaceType.QUALIFYING || RaceKind == Magic.Game.Common.User.RaceType.TOURNAMENT;
			if (flag)
			{
				Reporter.Disqualify(AmbientAudio.DisqualifiedScreen.DisqualifiedReason.REASON_CRASH);
			}
		}
		
		public virtual void ReportFlagMissed(App.Replay.FlagRecord record)
		{
			// Missed flags follow the same rule as crashes: disqualification only for qualifying
			// and tournament races.
			bool flag = RaceKind == Magic.Game.Common.User.RaceType.QUALIFYING || RaceKind == Magic.Game.Common.User.RaceType.TOURNAMENT;
			if (flag)
			{
				Reporter.Disqualify(AmbientAudio.DisqualifiedScreen.DisqualifiedReason.REASON_FLAGMISSED);
			}
		}
	}
}
