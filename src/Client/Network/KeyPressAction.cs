/*
 * Defines scripted input steps driven through TimedCheck, which calls Check and reads whether the
 * step succeeded, failed, or should keep waiting. KeyPressAction makes one Input2 call on its
 * first Check and succeeds once 0.1 s have passed since then. RadioButtonAction and
 * TextInputAction look up a GUI control by id in the target returned by FindTarget, cache it, and
 * act on it once it is enabled and visible. ButtonPressAction reuses ButtonTrigger but treats
 * every button as visible.
 */
using UnityEngine;
using System;
using App.Globals;
using HasOffers;
using LightmapTransfer;

namespace Client.Network
{

#region Input Events / Control Events

// an input event is fired when a key is pressed
public class KeyPressAction : TimedCheck
{
    //--- Constants ---
    private const float kDurationTimeForwardKeyDown = 0.1f;

    //--- Members ---
    private KeyCode _keyCode;
    /// <summary>
    /// True until the first Check call, which makes the one-off Input2 call (Input2.A with the 0.1
    /// s duration when no key is set, otherwise Input2.b with the key) and records the start time.
    /// </summary>
    private bool _isFirstUpdate = true;
    private float _startTime = -1.0f;

    //--- Methods ---
    public KeyPressAction(Type type, KeyCode keyCode = KeyCode.None, string name = "", float timeout = 20.0f) : base(type, timeout, name)
    {
        this._keyCode = keyCode;
    }

    //--- Overrides ---
    override protected void Check(out bool successful, out bool failed, StepState state)
    {
        successful = false;
        failed = false;

        if (this._isFirstUpdate)
        {
            this._isFirstUpdate = false;

            if(this._keyCode == KeyCode.None) // if no key is specified forward after some default time
                Input2.A(kDurationTimeForwardKeyDown);
            else
                Input2.b(this._keyCode);  // else go if the key was pressed
            
            // save the time at this point
            this._startTime = Global.ElapsedTime;
        }
        else
        {
            // Success depends only on elapsed time. If the step started at 5.0 s, the first Check
            // after 5.1 s succeeds. This step never sets failed.
            if (this._startTime + kDurationTimeForwardKeyDown < Global.ElapsedTime)
                successful = true;
        }

    }
}


// an input event is fired when a gui control is pressed
public class ButtonPressAction : ButtonTrigger
{
    public ButtonPressAction(Type type, string id, string name = "", float timeout = 20.0f) : base(type, id, name, timeout)
    {
    }

    /// <summary>
    /// Reports every button as visible, whatever its actual state.
    /// </summary>
    override protected bool IsButtonVisible(Magic.Gui.Unity.Controls.Button button)
    {
        return true;
    }

}


// an input event is fired when a radio button is clicked
public class RadioButtonAction : TimedCheck
{
    //--- Members ---
    private readonly string _Id;
    private Magic.Gui.Unity.Controls.RadioButton _Button;


    //--- Methods ---
    public RadioButtonAction(Type type, string id, string name = "", float timeout = 20.0f) : base(type, timeout, name)
    {
        this._Id = id;
    }

    protected override void Check(out bool successful, out bool failed, StepState state)
    {
        // While a click is already handled or input is blocked, the step neither succeeds nor
        // fails, and it is tried again on a later Check.
        if (ServiceLocator.IsClickHandled() || ServiceLocator.IsInputBlocked())
        {
            failed = false;
            successful = false;
            return;
        }

        // The control is looked up once and then cached. If the target is not found or has no
        // screen state yet, the step keeps waiting. If the target exists but has no radio button
        // with this id, the step fails.
        if (this._Button == null)
        {
            ServiceLocator dialogGui = this.FindTarget();
            if (dialogGui != null && dialogGui.GetScreenState() != null)
            {
                this._Button = Magic.Gui.Unity.Reader.GuiHelper.FindControl<Magic.Gui.Unity.Controls.RadioButton>(this._Id, dialogGui);

                if (this._Button == null)
                {
                    successful = false;
                    failed = true;
                    return;
                }
            }
        }

        // A button that was found but is disabled or hidden keeps the step waiting.
        if (this._Button != null && ((Magic.Gui.Unity.Controls.Control)this._Button).IsEffectivelyEnabled() && this._Button.isVisible)
        {
            // The button's enabled flag is set to the inverse of its selected state. Then its
            // OnClick handler, if any, is invoked directly with the button itself.
            this._Button.SetEnabled(!this._Button.IsSelected());

            if (this._Button.OnClick != null)
                this._Button.OnClick(this._Button);

            failed = false;
            successful = true;
            return;
        }

        failed = false;
        successful = false;
    }

    public override string ToString()
    {
        return this.GetType().Name + " (id=" + this._Id + ", state=" + this.TargetType.Name + ")";
    }
}


// an input event is fired when a text input receives a text
public class TextInputAction : TimedCheck
{
    //--- Members ---
    private readonly string _Id;
    private readonly string _Text;
    private Magic.Gui.Unity.Controls.TextInput _TextInput;

    //--- Methods ---
    public TextInputAction(Type type, string id, string text, string name = "", float timeout = 20.0f) : base(type, timeout, name)
    {
        this._Id = id;
        this._Text = text;
    }

    protected override void Check(out bool successful, out bool failed, StepState state)
    {
        if (ServiceLocator.IsClickHandled() || ServiceLocator.IsInputBlocked())
        {
            failed = false;
            successful = false;
            return;
        }

        // Same lookup rules as RadioButtonAction. The step keeps waiting while the target is not
        // ready, and fails if the target has no text input with this id.
        if (this._TextInput == null)
        {
            ServiceLocator dialogGui = this.FindTarget();
            if (dialogGui != null && dialogGui.GetScreenState() != null)
            {
                this._TextInput = Magic.Gui.Unity.Reader.GuiHelper.FindControl<Magic.Gui.Unity.Controls.TextInput>(this._Id, dialogGui);

                if (this._TextInput == null)
                {
                    successful = false;
                    failed = true;
                    return;
                }
            }
        }

        if (this._TextInput != null && ((Magic.Gui.Unity.Controls.Control)this._TextInput).IsEffectivelyEnabled() && this._TextInput.isVisible)
        {
            // The whole text is set in one step, not typed key by key.
            this._TextInput.SetText(this._Text);

            failed = false;
            successful = true;
            return;
        }

        failed = false;
        successful = false;
    }

    public override string ToString()
    {
        return this.GetType().Name + " (name=" + this._Id + ", state=" + this.TargetType.Name + ")";
    }
}


#endregion



}
