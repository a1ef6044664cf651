/*
 * A timed check that succeeds once more than delayTime seconds have passed since the wait began.
 * The base timeout is lengthened by the delay.
 */
namespace Client.Network
{
    using App.Globals;
    using HasOffers;

    public class DelayTrigger : TimedCheck
    {
        private float delayTime;
        private float waitStart;

        public DelayTrigger(System.Type targetType, float delayTime, string name = "", float nextUpdate = 20)
            : base(targetType, nextUpdate + delayTime, name)
        {
            this.delayTime = delayTime;
        }

        protected override void Check(out bool res, out bool stop, StepState times)
        {
            res = false;
            stop = false;
            // A waitStart of 0 means not waiting. The first check starts the wait, and success
            // resets it, so the next wait starts afresh.
            if (waitStart <= 0)
            {
                waitStart = Global.ElapsedTime;
            }
            else if (Global.ElapsedTime - waitStart > delayTime)
            {
                waitStart = 0;
                res = true;
            }
        }
    }
}
