/*
 * A timed check that runs the given callback whenever its check finds the target state, and then
 * reports success. Without the target it reports no success. It never sets stop.
 */
namespace Client.Network
{
    using App.Globals;
    using HasOffers;
    using LightmapTransfer;

    public class ActionTrigger : TimedCheck
    {
        private System.Action action;

        public ActionTrigger(System.Type targetType, System.Action action, string name = "", float nextUpdate = 20)
            : base(targetType, nextUpdate, name)
        {
            this.action = action;
        }

        protected override void Check(out bool res, out bool stop, StepState times)
        {
            stop = false;
            // The action runs on every successful check, not just once.
            ServiceLocator state = FindTarget();
            if (state != null)
            {
                Global.Assert(action != null);
                action();
                res = true;
            }
            else
            {
                res = false;
            }
        }
    }
}
