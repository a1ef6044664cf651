/*
 * Presses a GUI button, found by id, as a timed check. On each check, if clicks and input are not
 * blocked globally and the GUI is shown, it looks up the button in the target state's screen. It
 * calls the button's click handler only when the button is enabled and visible through its whole
 * parent chain. On timeout it logs the first reason, in the same order the check tests them, why
 * the press could not happen.
 */
namespace Client.Network
{
    using App.Globals;
    using HasOffers;
    using LightmapTransfer;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;

    public class ButtonTrigger : TimedCheck
    {
        private readonly string buttonId;

        public ButtonTrigger(System.Type targetType, string id, string name = "", float nextUpdate = 20)
            : base(targetType, nextUpdate, name)
        {
            buttonId = id;
        }

        protected override void Check(out bool res, out bool stop, StepState times)
        {
            // When any global block applies, control falls to the final unsuccessful, non-stopping
            // result, so a later check can retry.
            if (!ServiceLocator.IsClickHandled() && !ServiceLocator.IsInputBlocked() && !Global.HideGui)
            {
                Button button = null;
                ServiceLocator state = FindTarget();
                if (state != null && state.GetScreenState() != null)
                {
                    button = GuiHelper.FindControl<Button>(buttonId, state);
                    // A loaded screen without the button is the only failure that sets stop. Every
                    // other failure leaves stop false.
                    if (button == null)
                    {
                        res = false;
                        stop = true;
                        return;
                    }
                }
                // button stays null when the target state or its screen is missing, so that case
                // also ends in an unsuccessful retry.
                if (button != null && button.IsEffectivelyEnabled() && IsButtonVisible(button))
                {
                    if (button.OnClick != null)
                    {
                        // A button with no handler still counts as pressed.
                        button.OnClick(button);
                    }
                    stop = false;
                    res = true;
                    return;
                }
            }
            stop = false;
            res = false;
        }

        protected override void OnTimeout()
        {
            base.OnTimeout();
            ServiceLocator state;

            // Both global flags are logged independently, so both messages can appear, and the
            // target diagnosis below runs either way.
            if (ServiceLocator.IsClickHandled())
            {
                Global.LogMessage("Buttons deactivated globally (State.ButtonsDeactivated)", null);
            }
            if (ServiceLocator.IsInputBlocked())
            {
                Global.LogMessage("Buttons disabled globally (State.ButtonsDisabled)", null);
            }

            if ((state = FindTarget()) == null)
            {
                Global.LogMessage("state '" + TargetType.Name + "' not active, current state tree:", null);
                Global.DumpHierarchy(null, 0);
            }
            else if (state.GetScreenState() == null)
            {
                Global.LogMessage("no active RootControl, state=" + state.GetType().Name, null);
            }
            else
            {
                Button button = GuiHelper.FindControl<Button>(buttonId, state);
                if (button == null)
                {
                    Global.LogMessage("Button " + buttonId + " not found, state=" + state.GetType().Name, null);
                }
                else if (!button.IsEffectivelyEnabled())
                {
                    Global.LogMessage("Button " + buttonId + " not enabled, state=" + state.GetType().Name, null);
                }
                else if (!IsButtonVisible(button))
                {
                    Global.LogMessage("Button " + buttonId + " not visible, state=" + state.GetType().Name, null);
                }
            }
        }

        public override string ToString()
        {
            return GetType().Name + " (id=" + buttonId + ", state=" + TargetType.Name + ")";
        }

        /// <summary>
        /// Walks from the button up through its parents. Any invisible ancestor hides the button,
        /// even if the button itself is visible.
        /// </summary>
        protected virtual bool IsButtonVisible(Button button)
        {
            Control c = button;
            while (c != null)
            {
                if (!c.isVisible)
                {
                    return false;
                }
                c = c.GetParent();
            }
            return true;
        }
    }
}
