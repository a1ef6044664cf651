/*
 * Decides whether a track's qualifier competition is active and reports it in a dialog. On entry
 * it reuses the stored calendar data when that data is still recent enough. Otherwise it queues a
 * GetCompetitionCalendarCommand and pushes the network transfer state. HandleMessage takes the
 * transfer's answer, stores the edition's calendar, the time offset and the date, and calls
 * ShowResult. ShowResult builds the localized text and pushes ActiveResultDialog or ErrorState.
 * When either dialog returns, the state moves on with Result set.
 */
using System;
using App.Globals;
using LightmapTransfer;
using Configuration;
using Geometry;
using App.Flow;
using App.Requests;
using Magic.Gui.Unity.Controls;

namespace App.Achievements
{
  public class TrackActivationResult : ServiceLocator
  {
    public enum ActivationResult
    {
      RESULT_TRACK_ACTIVE,
      RESULT_TRACK_INACTIVE,
      RESULT_UPDATE_FAILED,
      RESULT_CANCEL
    }

    public string TrackName;
    /// <summary>
    /// RESULT_CANCEL on entry. ShowResult replaces it with active or inactive, or it becomes
    /// RESULT_UPDATE_FAILED when the transfer returns while still running.
    /// </summary>
    public TrackActivationResult.ActivationResult Result;
    public DateTime CalendarTime;
    public double SecondsSinceCalendar;
    /// <summary>
    /// Milliseconds from the calendar's EditionDate to local now; ShowResult adds it to the entry's
    /// start date before comparing with now.
    /// </summary>
    public long ElapsedMilliseconds;

    public override void HandleMessage(GameMessage message)
    {
      base.HandleMessage(message);
      if ((object) message is ActiveResultDialog || (object) message is ErrorState) {
        NextState();
        return;
      }
      StateNetworkTransfer controller = (object) message as StateNetworkTransfer;
      if ((UnityEngine.Object) controller != (UnityEngine.Object) null)
      {
        // A transfer that returns while still transferring counts as a failed update and advances
        // without a dialog.
        if (controller.IsTransferring)
        {
          Result = TrackActivationResult.ActivationResult.RESULT_UPDATE_FAILED;
          NextState();
        }
        else
        {
          GetCompetitionCalendarCommand parameter = ((StateNetworkTransfer) (object) message).FindCommand<GetCompetitionCalendarCommand>();
          if (parameter != null)
          {
            if (parameter.Edition != null) 
            { 
              // Ticks are 100 ns, so dividing by TicksPerMillisecond gives whole milliseconds; an
              // EditionDate 1.5 s behind now yields 1500.
              ElapsedMilliseconds = (DateTime.Now.Ticks - parameter.EditionDate.Ticks) / TimeSpan.TicksPerMillisecond;
              ServiceLocator.Get<SkiEconomy>().SetServerTimeDiff(ElapsedMilliseconds);
              ServiceLocator.Get<UserConfigSection>().GetConfig().TrackActivation.UpdateXml(parameter.Edition);
              CalendarTime = parameter.EditionDate;
              SecondsSinceCalendar = parameter.Value;
            }
            // Shown even without an edition, using the config data already stored; if the command
            // is missing, nothing happens.
            ShowResult();
          }
        }
      } 
    }

    public override void OnExit()
    {
      ServiceLocator.Get<MenuStack>().Pop(this);
      base.OnExit();
    }

    public override void OnEnter()
    {
      base.OnEnter();
      BlocksInput = true;
      ServiceLocator.Get<MenuStack>().Push(this);
      this.Result = ActivationResult.RESULT_CANCEL;

      // Zero or less skips the shortcut, so a new calendar is always fetched.
      if (SecondsSinceCalendar > 0)
      {
        XmlTrackActivatorEntry item = this.FindQualifierEntry();
        if (item != null)
        {
          int diffToActivationStart = (int)item.LocalStartDate.Subtract(CalendarTime).TotalSeconds;
          Global.LogCategory(LogCat.TRACK_ACTIVATION, string.Empty + diffToActivationStart + " seconds until the track gets activated");
          if (diffToActivationStart > 0)
          {
            Global.LogCategory(LogCat.TRACK_ACTIVATION, "track is still not active");
            double diffDataAge = Global.ElapsedTime - SecondsSinceCalendar;
            Global.LogCategory(LogCat.TRACK_ACTIVATION, "it has been " + diffDataAge + " seconds since the last getCompetitionCalendar" );
            // Cached data stays valid while its age does not exceed the seconds left until
            // activation: with a start 600 s after CalendarTime, data 120 s old is shown directly,
            // while data 700 s old is fetched again.
            if (diffDataAge <= diffToActivationStart)       
            {
              Global.LogCategory(LogCat.TRACK_ACTIVATION, "show result directly");
              ShowResult();
              return;
            }
          }
        }
      }

      string raceId = ServiceLocator.Get<TrackCatalog>().Edition.Id;
      ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetCompetitionCalendarCommand(null, raceId));
      string key = "StateGameMenuActivateTracks.Text.ActivatingTrack";
      string territory = Localization.Get(key);
      // The loading text names the track by replacing %track% in the localized template.
      territory = territory.Replace("%track%", Localization.Get(TrackName));
      ServiceLocator.Get<StateNetworkTransfer>().customMessage = territory;
      this.PushState<StateNetworkTransfer>();
    }

    private string FormatDate(DateTime dt)
    {
      string language = ServiceLocator.Get<UserConfigSection>().GetConfig().Language;
      string culture = ServiceLocator.Get<TrackCatalog>().Edition.Culture;
      System.Globalization.CultureInfo cultureInfo = CultureMap.GetCulture(culture, language);
      // Uses the short date and time pattern "g" of the culture picked from the edition's culture
      // and the user's language.
      return dt.ToString("g", (IFormatProvider)cultureInfo);
    }

    private XmlTrackActivatorEntry FindQualifierEntry()
    {
      XmlTrackActivatorEntry[] array = ServiceLocator.Get<UserConfigSection>().GetConfig().TrackActivation.GetDecoded().Tracks;
      int index = ServiceLocator.Get<TrackCatalog>().GetTrackId(TrackName);
      for (int index1 = 0; index1 < array.Length; ++index1)
      {
        XmlTrackActivatorEntry trackActivatorEntry = array[index1];
        // Only the first qualifier entry with the track's id counts; null when none matches.
        if (trackActivatorEntry.TrackId == index && trackActivatorEntry.IsQualifier)
          return trackActivatorEntry;
      }
      return (XmlTrackActivatorEntry) null;
    }

    private void ShowResult()
    {
      bool active = false;
      DateTime localStartDate = DateTime.Now;
      bool isActivatable = false;
      XmlTrackActivatorEntry item = this.FindQualifierEntry();
      if (item != null)
      {
        isActivatable = true;
        active = item.IsEnabled;
        localStartDate = item.LocalStartDate;
      }
      string key = "StateGameMenuActivateTracks.Text";
      // Three texts: enabled, disabled, or no competition when the track has no qualifier entry.
      string dateText = Localization.Get(key + (isActivatable ? (!active ? ".ResultDisabled" : ".ResultEnabled") : ".ResultNoCompetition"));
      string territory = Localization.Get(this.TrackName);
      dateText = dateText.Replace("%track%", territory);
      bool isActive = isActivatable ? active : false;
      if (isActivatable && !active)
      {
        DateTime time = localStartDate.AddMilliseconds((double)this.ElapsedMilliseconds);
        long ping = (DateTime.Now.Ticks - time.Ticks) / TimeSpan.TicksPerMillisecond;
        // timespan is the shifted start minus now: a start 2 h 5 min ahead gives 02:05:00 in the
        // span text, while a start 6 h or more ahead, or already passed, shows the formatted date
        // instead.
        TimeSpan timespan = TimeSpan.FromMilliseconds((double)(ping * -1));
        Global.LogCategory(LogCat.TRACK_ACTIVATION, "diff to competition: " + timespan.TotalSeconds);
        string key2;
        if (timespan.TotalHours > 0 && timespan.TotalHours < 6)
        {
          key2 = Localization.Get("StateGameMenuActivateTracks.Text.Span");
          string text = timespan.Hours.ToString("00") + ":" + timespan.Minutes.ToString("00") + ":" + timespan.Seconds.ToString("00");
          key2 = key2.Replace("%timespan%", text);
        }
        else
        {
          key2 = Localization.Get("StateGameMenuActivateTracks.Text.Date");
          key2 = key2.Replace("%date%", this.FormatDate(localStartDate));
        }
        dateText += " " + key2;
      }
      // ActiveResultDialog only for an active qualifier; inactive or missing ones go to
      // ErrorState, and the return of either dialog advances the state in HandleMessage.
      if (isActive)
        this.PushState<ActiveResultDialog>().Text.SetText(dateText);
      else
        this.PushState<ErrorState>().Text.SetText(dateText);
      this.Result = active ? TrackActivationResult.ActivationResult.RESULT_TRACK_ACTIVE : TrackActivationResult.ActivationResult.RESULT_TRACK_INACTIVE;
    }
  }
}
