/*
 * Base for checks that Run polls repeatedly until a time limit passes. The first Run stores the
 * start time, and each later Run compares elapsed PrimaryMetric against TimeLimit before calling
 * the subclass's Check. AbortOnTimeout chooses between two timeout results: report through
 * checkFaild, or log through OnTimeout and set timeFinish.
 */
using System;
using System.Linq;

using Object = UnityEngine.Object;

using App.Globals;
using LightmapTransfer;

namespace HasOffers
{   
    public abstract class TimedCheck
    {
        private const float StartDelay = 0f;

        public bool AbortOnTimeout;
        public string Description;

        protected readonly Type TargetType;
        protected float TimeLimit;
        protected float StartTime = -1f;

        protected TimedCheck(Type targetType, float timeLimit, string descr = "")
        {
            this.TargetType = targetType;
            this.TimeLimit = timeLimit;
            this.Description = descr;
        }
        /// <summary>
        ///  Метод, в котором будет описываться проверить условие, для которого необходимо ожидать в дополнительном Update
        /// </summary>
        protected abstract void Check(out bool checkFaild, out bool timeFinish, StepState request);

        /// <summary>
        /// Получить ссылку на объект выкачиваемого XML-файла
        /// </summary>
        /// <returns> Ссылка на объект выкачиваемого XML-файла </returns>
        protected ServiceLocator FindTarget()
        {
            ServiceLocator obj = Object.FindObjectOfType(this.TargetType) as ServiceLocator;
            // Returns the target only if it is inited, has read its data and has no data error;
            // otherwise returns null.
            return obj != null && obj.IsInited && obj.IsDataReaded && !obj.DataError ? obj : null;
        }

        /// <summary>
        /// Выполнить проверку
        /// </summary>
        public void Run(out bool checkFaild, out bool timeFinish, StepState request)
        {
            // The -1 sentinel marks "not started", so the first call only records the start and
            // does not test the limit.
            if (StartTime == -1)
                StartTime = Global.PrimaryMetric;
            else if (Global.PrimaryMetric - StartTime > TimeLimit)
            {
                // With TimeLimit 30 and StartTime 10, a metric of 41 gives 31 > 30. An aborting
                // check then reports checkFaild true and timeFinish false, without logging.
                if (AbortOnTimeout)
                {
                    timeFinish = false;
                    checkFaild = true;
                    return;
                }

                OnTimeout();
                timeFinish = true;
                checkFaild = false;
                return;
            }

            // StartDelay is 0, so after the first call Check runs whenever the elapsed metric is
            // not negative.
            if (Global.PrimaryMetric - StartTime >= StartDelay)
                Check(out checkFaild, out timeFinish, request);
            else
                checkFaild = timeFinish = false;

            // In batch mode, a logged error forces timeFinish after Check has run, overriding its
            // result.
            if (Global.hasLoggedError && Global.IsBatchMode)
            {
                timeFinish = true;
            }
        }

        protected virtual void OnTimeout()
        {
            Global.LogErrorMessage("Maximum time of " + TimeLimit + " seconds has been reached for " + this + " - aborting!", null);
        }

        /// <summary>
        /// Builds a TeamCity service message, such as ##teamcity[buildStatisticValue key='k'
        /// value='v'], with key and value inserted without escaping.
        /// </summary>
        protected String FormatStatistic(string key, string value)
        {
            System.Text.StringBuilder buildTeamCityLog = new System.Text.StringBuilder();
            buildTeamCityLog.Append("##teamcity[buildStatisticValue key='").Append(key).Append("' value='").Append(value).Append("']");
            return buildTeamCityLog.ToString();
        }
    }
}
