/*
 * Decides when to show a rating prompt, using counters kept in the saved user config. OnEnter
 * counts an app start, stamps the first-session time if it is missing, and computes thresholds
 * that grow with each "later" answer. OnBestTimeRecorded counts best times, OnLaterSelected
 * increments the later count and resets the counters, and DisableRateDialog turns the prompt off.
 * Each change is saved immediately. OnEnter loads the config that the other methods use, so it
 * must run first.
 */
using System;

using App.Flow;
using LightmapTransfer;

namespace AmbientAudio
{
	public class RateDialogController : ServiceLocator
	{
        private const int BaseBestTimes = 3;

        private const int BaseDays = 10;
        private const int BaseAppStarts = 7;

        private int requiredBestTimes;
        private XmlGameUserConfig config;

        private int requiredDays;
        private int requiredAppStarts;
        
        public RateDialogController()
		{
		}

		public override void OnEnter()
		{
			config = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
            if (config.RateDialog.Enabled)
            {
                // The step is Later + 1. With base 7: Later 0 gives 7, Later 1 gives 7+7=14, Later
                // 2 gives 7+14=21, and Later 3 gives 14+21=35.
                requiredAppStarts = ScaleThreshold(BaseAppStarts, config.RateDialog.Later + 1);
                requiredDays = ScaleThreshold(BaseDays, config.RateDialog.Later + 1);
                requiredBestTimes = ScaleThreshold(BaseBestTimes, config.RateDialog.Later + 1);

                ++config.RateDialog.AppStarts;

                // A zero timestamp means no session has been stamped since the last reset, so the
                // current UTC time is recorded.
                if (config.RateDialog.TimestampTicks == 0)
                {
                    var universalTime = DateTime.Now.ToUniversalTime();
                    config.RateDialog.TimestampTicks = universalTime.Ticks;
                }
                
                ServiceLocator.Get<UserConfigSection>().Save();
            }
        }

        public void OnBestTimeRecorded()
        {
            if (config.RateDialog.Enabled)
            {
                ++config.RateDialog.BestTimes;
                ServiceLocator.Get<UserConfigSection>().Save();
            }
        }

        public void DisableRateDialog()
        {
            config.RateDialog.Enabled = false;
            ServiceLocator.Get<UserConfigSection>().Save();
        }

        public void OnLaterSelected()
        {
            ++config.RateDialog.Later;
            config.RateDialog.AppStarts = 0;
            config.RateDialog.BestTimes = 0;
            config.RateDialog.TimestampTicks = 0;
            ServiceLocator.Get<UserConfigSection>().Save();
        }

        public bool ShouldShowRateDialog()
        {
            if (!config.RateDialog.Enabled)
            {
                return false;
            }

            var now = DateTime.Now.ToUniversalTime();
            // DateTime ticks are 100 ns, so dividing by 10000 converts the elapsed ticks to
            // milliseconds.
            var timeSinceFirstSessionMS = (now.Ticks - config.RateDialog.TimestampTicks) / 10000;
            TimeSpan timeSinceFirstSession = TimeSpan.FromMilliseconds(timeSinceFirstSessionMS);

            // The app-start count alone can trigger the prompt. Best times and elapsed days count
            // only before the first "later" answer; for example, with Later 0 and 3 best times the
            // prompt is shown.
            bool mIsTimeReached = config.RateDialog.AppStarts >= requiredAppStarts;
            mIsTimeReached = mIsTimeReached || (config.RateDialog.Later == 0 && ! (config.RateDialog.BestTimes < requiredBestTimes));
            mIsTimeReached = mIsTimeReached || (config.RateDialog.Later == 0 && ! (timeSinceFirstSession.Days < requiredDays));
            
            return mIsTimeReached;
        }

        /// <summary>
        /// Steps 0 and 1 return baseValue; each higher step sums the two steps below it.
        /// </summary>
        private int ScaleThreshold(int baseValue, int step)
        {
            return (step >= 2) ? ScaleThreshold(baseValue, step - 2) + ScaleThreshold(baseValue, step - 1) : baseValue;
        }
    }
}
