/*
 * Handles push messages for Android. Callback splits the plugin's semicolon-separated replies and
 * shows a popup for each "receive" reply. InvokeWithOutput answers "register" and "schedule"
 * locally, and schedules the popup with the Scheduler instead of the device.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

using App.Commands;
using App.Globals;

public class PushMessageAndroidManager : App.Flow.PushMessageBase
{
    protected override void Callback(string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            // A "receive" reply must have at least four fields: field 1 is logged, and fields 2
            // and 3 become the title and text.
            ReturnValues = message.Split(';');

            switch (ReturnValues[0])
            {
                case "receive":
                    Global.LogCategory(LogCat.PLUGINS, "received a push message: " + ReturnValues[1]);
                    this.ShowPushNotification(ReturnValues[2], ReturnValues[3]);
                    break;
            }
        }

        // Moves to the next state only on mobile while active. This runs even when the message was
        // empty.
        if (Global.CurrentPlatform == ApplicationPlatform.MOBILE && IsActive())
        {
            NextState();
        }
    }

    public override void CancelAll()
    {
        // Off mobile, scheduled messages live in the local Scheduler, so it is cancelled before
        // the plugin call.
        if (Global.CurrentPlatform != ApplicationPlatform.MOBILE)
        {
            Scheduler.Cancel();
        }

        this.Invoke("cancelAllSchedules");
    }

    public override void CancelSchedule(string id)
    {
        if (Global.CurrentPlatform != ApplicationPlatform.MOBILE)
        {
            Scheduler.Cancel();
        }

        Global.LogCategory(LogCat.PLUGINS, "cancel message schedule " + id);

        this.Invoke("cancelSchedule", id);
    }

    protected override string InvokeWithOutput(string function, out string package, params string[] args)
    {
        switch (function)
        {
            case "register":
                package = "register;";
                return null;
            case "schedule":

                package = "schedule";

                // args[4] is parsed as an integer delay for Scheduler.Schedule and throws if it is
                // not numeric. The delayed popup takes args[2] and args[3] as its title and text.
                int timerfactor = Convert.ToInt32(args[4]);

                Scheduler.Schedule(delegate
                {
                    this.ShowPushNotification(args[2], args[3]);
                }, timerfactor);

                return null;
            // Unknown functions are logged, then passed on to the base implementation.
            default:
                Global.LogCategoryMessage(LogCat.PLUGINS, "PushMessagePluginManager.ForgeCall(" + function + ")", null);
                break;
        }

        return base.InvokeWithOutput(function, out package);
    }

    public override void Register(string id)
    {
        this.Invoke("register", id);
    }

    public override void Schedule(string title, string text, string ticker, string sound, int seconds)
    {
        Global.LogCategory(LogCat.PLUGINS, "scheduling message " + title + " in " + seconds + " seconds");

        this.Invoke("schedule", title, text, ticker, sound, seconds.ToString());
    }

}
