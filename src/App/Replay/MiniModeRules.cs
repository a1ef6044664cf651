/*
 * Race rules for the MINIMODE_ROWDY mode: a crash applies damage only when the track controller is
 * not in its active state, and neither a crash nor a missed flag disqualifies.
 */
using Magic.Game.Common.User;
namespace App.Replay
{
	public class MiniModeRules : RaceRules
	{
		public MiniModeRules(Magic.Game.Common.User.RaceType raceKind) : base(raceKind)
		{
		}
		
		public override void ReportCrash()
		{
			if (!LightmapTransfer.ServiceLocator.Get<AmbientAudio.RaceTrackController>().IsActiveState())
			{
				LightmapTransfer.ServiceLocator.Get<App.Achievements.SkiEconomy>().ApplyDamage();
			}
		}
		
		public override void ReportFlagMissed(App.Replay.FlagRecord record)
		{
		}
	}
}
