/*
 * Shows queued notifications one at a time in a dialog that slides in, stays for a fixed time and
 * slides back out. Callers add entries through TryQueue, TryQueueAchievement or QueueNotification,
 * which attach this state to the root node when it is not active; OnEnter then starts the first
 * entry, or leaves the state if the queue is empty. OnUpdate moves the dialog toward
 * mTargetPosition each frame and counts down the auto-close timer. When the timer ends, the dialog
 * slides to mNextPosition, and arriving there dequeues the next entry or calls NextState.
 * Achievement records are turned into a localized title, description and icon path before they are
 * queued.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using App.Globals;
using App.Requests;
using Configuration;
using Geometry;
using LightmapTransfer;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

// ReSharper disable InconsistentNaming

namespace App.Flow
{
/// <summary>
/// Notification Popup Gui State
/// </summary>
public class NotificationPopup : ServiceLocator
{
	//--- Types ---
	
	public class Notification
	{
		/// <summary>
		/// Filled by TryQueue or FromAchievement and copied to LabelTitle, TextDesc and ImageIcon
		/// in BeginNotification; an empty IconPath keeps whatever texture the icon already shows.
		/// </summary>
		public string Description;
		public string IconPath;
		public string Title;
	}
	
	//--- Constants ---

	public const int AttendedTournamentId = 0x27; // 39
	
	/// <summary>
	/// TryQueue and TryQueueAchievement refuse new entries once this many are waiting;
	/// QueueNotification itself does not check the limit.
	/// </summary>
	private const int MAX_QUEUE_SIZE = 6;
	/// <summary>
	/// Counted down in OnUpdate by the same elapsed value that drives sliding.
	/// </summary>
	private const int AUTO_CLOSE_SECONDS = 5;
	/// <summary>
	/// A slide covers its full distance after this much elapsed time, because each frame moves by
	/// elapsed / 0.5 of the total offset.
	/// </summary>
	private const float DEFAULT_SLIDE_SECONDS = 0.5f;
	
	//--- Fields ---
	
	public Canvas					CanvasContent;
	public Canvas					CanvasDialog;
	public Image					ImageIcon;
	public Label					LabelTitle;
	public Text						TextDesc;
	private Queue<Notification>		mQueue				= new Queue<Notification>();
	/// <summary>
	/// -1 means there is no previous reading, so OnUpdate takes the current value and the first
	/// frame's elapsed is 0; BeginNotification resets it for every entry.
	/// </summary>
	private float					mCurrentTime		= -1;
	private bool					mSliding;
	
	// Positions
	private Vector2					mCurrentPosition;
	/// <summary>
	/// Resting position where the dialog is fully shown: mOrigMsgSize, plus the ad height when an
	/// ad is showing.
	/// </summary>
	private Vector2					mLastPosition;
	/// <summary>
	/// Off-screen spot with y set to minus the dialog height; every slide-in starts here and every
	/// slide-out ends here, and arriving here ends the current entry.
	/// </summary>
	private Vector2					mNextPosition;
	/// <summary>
	/// End point of the running slide; CleanupCurrent compares it with mNextPosition to tell a
	/// slide-out from a slide-in.
	/// </summary>
	private Vector2					mTargetPosition;
	
	// Speed
	private Vector2					mSpeed;
	
	// Time
	private float					mAutoCloseTimer;
	
	/// <summary>
	/// Dialog y read from the layout when the GUI is first loaded, before any slide has moved it.
	/// </summary>
	private float					mOrigMsgSize;
	
	/// <summary>
	/// May be null; only BeginNotification reads it, to push the dialog down by the ad's screen
	/// height.
	/// </summary>
	private AdMobPluginManager		mAdMob;
	
	//--- Methods ---
	
	public override void OnExit()
	{
		base.OnExit();
	}

	public override void OnEnter ()
	{
		base.OnEnter();
			
		mAdMob	= Get<AdMobPluginManager>();
		
		// An empty queue means there is nothing to show, so the state leaves at once.
		if (!BeginNotification()) {
			NextState();
		}
	}
	
	public override void OnUpdate ()
	{
		base.OnUpdate();
		
		if (mCurrentTime <= 0) {
			mCurrentTime = Global.PrimaryMetric;
		}
		var elapsed = Global.PrimaryMetric - mCurrentTime;
		mCurrentTime = Global.PrimaryMetric;
		
		//---------------
		// Update Slide
		//---------------
		if (mSliding) {
			// New pos
			float tempX = mCurrentPosition.x + (elapsed / DEFAULT_SLIDE_SECONDS * mSpeed.x);
			// mSpeed holds the whole offset of the slide; for example, start y -80, target 40 and
			// elapsed 0.1 give -80 + 0.1 / 0.5 * 120 = -56.
			float tempY = mCurrentPosition.y + (elapsed / DEFAULT_SLIDE_SECONDS * mSpeed.y);
			
			// Check Y
			var heightTarget = (mCurrentPosition.y < mTargetPosition.y) ? mTargetPosition.y : mCurrentPosition.y;
			// Source and target are simply the smaller and larger of the current and target
			// values, so the clamp below stops the dialog exactly on mTargetPosition instead of
			// overshooting it.
			var heightSource = heightTarget != mCurrentPosition.y ? mCurrentPosition.y : mTargetPosition.y;
			
			// Check X
			var widthTarget = (mCurrentPosition.x < mTargetPosition.x) ? mTargetPosition.x : mCurrentPosition.x;
			var widthSource = widthTarget != mCurrentPosition.x ? mCurrentPosition.x : mTargetPosition.x;
			
			// Clamp target position
			tempY = Mathf.Clamp(tempY, heightSource, heightTarget);
			tempX = Mathf.Clamp(tempX, widthSource, widthTarget);
			
			// Apply
			CanvasDialog.SetX(tempX);
			CanvasDialog.SetY(tempY);
			mCurrentPosition.x = tempX;
			mCurrentPosition.y = tempY;
			
			// Check pos
			if (mCurrentPosition == mTargetPosition) {
				// Fires once both axes land on the target; the clamp is what makes this equality
				// reachable.
				CleanupCurrent(mCurrentPosition);
			}
		}
		
		//-----------
		// Auto-Close
		//-----------
		if (mAutoCloseTimer > 0) {
			// The slide-in and the countdown run at the same time, so the slide-in time is part of
			// the 5-unit wait.
			mAutoCloseTimer -= elapsed;
			// Setting -1 stops the countdown until BeginNotification reloads it; the SlideIn call
			// toward mNextPosition is the slide-out.
			if (mAutoCloseTimer <= 0) {
				// Deinit Timer
				mAutoCloseTimer = -1;
				
				// Slide out
				SlideIn(mNextPosition);
			}
		}
	}
	
	public void ClearQueue()
	{
		// Drops only the waiting entries; the entry on screen still slides out, and with nothing
		// left NextState follows.
		mQueue.Clear();
	}
	
	public bool TryQueue(string title, string body, string icon)
	{
		if (mQueue.Count >= MAX_QUEUE_SIZE) {
			return false;
		}
		
		var notification = new Notification();
		notification.Title = title;
		notification.Description = body;
		notification.IconPath = icon;
		QueueNotification(notification);
		return true;
	}
	
	public bool TryQueueAchievement(AchievementRecord achievement)
	{
		if (mQueue.Count >= MAX_QUEUE_SIZE) {
			return false;
		}
		
		QueueNotification(FromAchievement(achievement));
		return true;
	}
	
	public void QueueNotification(Notification notification)
	{
		mQueue.Enqueue(notification);
		
		// Attaching only when inactive keeps the state from being added twice; an active state
		// picks up the new entry when the current one slides out.
		if (!IsActive()) {
			GameMessage.GetRootNode().AddChild(this);
		}
	}
	
	private string FormatTime(int ms)
	{
		// Example: 3725000 gives 3725 s, 62 min and 1 h, then 2 min and 5 s, formatted as
		// "1:02:05"; the hours are not padded.
		int seconds = (int)(ms * 0.001f);
		int minutes = seconds/60;
		int hours = minutes/60;
		
		minutes -= hours * 60;
		seconds -= hours * 3600 + minutes * 60;
		
		return hours + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
	}
	
	private Notification FromAchievement(AchievementRecord achievement)
	{
		var notification = new Notification();
		
		// Each record type reads its icon from a different list in XmlAppSectionAchievements; if
		// no config entry matches, xmlAchieve is null and reading Icon throws.
		if (achievement is TriggeredAchievementRecord) {
			var xmlAchieve = AppConfig.GetSection<XmlAppSectionAchievements>().GetTriggered(achievement.id);
			notification.IconPath = "Gui/Textures/" + xmlAchieve.Icon + ".png";
			notification.Title = Localization.Get("AchievementTri" + achievement.id);
			notification.Description = Localization.Get("AchievementTriDesc" + achievement.id);
		} else if (achievement is AchievementTournamentEntry) {
			var collectibleAchievement = (AchievementTournamentEntry) achievement;
			var xmlAchieve = AppConfig.GetSection<XmlAppSectionAchievements>().GetCollectible(collectibleAchievement.id, collectibleAchievement.WeatherId);
			
			var icon =  xmlAchieve.Icon;
			// Levels 40 to 43 append one suffix letter to the icon name, so level 41 turns "Cup"
			// into "CupS"; any other level keeps the base name.
			icon +=  collectibleAchievement.Level != 40 ? string.Empty : "B";
			icon +=  collectibleAchievement.Level != 41 ? string.Empty : "S";
			icon +=  collectibleAchievement.Level != 42 ? string.Empty : "G";
			icon +=  collectibleAchievement.Level != 43 ? string.Empty : "D";

			notification.IconPath = "Gui/Textures/" + icon + ".png";
			notification.Title = Localization.Get("AchievementColl" + collectibleAchievement.id + "_" + collectibleAchievement.WeatherId);
			notification.Description = Localization.Get("AchievementCollDesc" + collectibleAchievement.id + "_" + collectibleAchievement.WeatherId);
			notification.Title += " " + Localization.Get("AchievementLevel" + collectibleAchievement.Level);
			
			// Track is substituted in four forms: raw, divided by 1000 with two decimals for both
			// %m% and %km%, and as h:mm:ss through FormatTime, which reads it as milliseconds.
			var meters = collectibleAchievement.Track;
			notification.Description = notification.Description.Replace("%c%", meters.ToString());
			notification.Description = notification.Description.Replace("%m%", (meters * 0.001f).ToString("0.00"));
			notification.Description = notification.Description.Replace("%km%", (meters * 0.001f).ToString("0.00"));
			notification.Description = notification.Description.Replace("%t%", FormatTime(meters));
			
		} else if (achievement is AchievementTrackEntry) {
			var achieveCounter = (AchievementTrackEntry) achievement;
			var xmlAchieve = AppConfig.GetSection<XmlAppSectionAchievements>().GetTournament(achieveCounter.id);
			
			var editionName = Get<TrackCatalog>().GetTrackName(Convert.ToInt32(achieveCounter.Track));
			var premiumTitle = Localization.Get(editionName);
			
			notification.IconPath = "Gui/Textures/" + xmlAchieve.Icon + ".png";
			notification.Title = premiumTitle + ": ";
			
			ProgressValue trackResult;
			// The attended id and a missing progress entry both produce the attended text;
			// otherwise the stored rank replaces %r%.
			if (achieveCounter.id == AttendedTournamentId) {
				notification.Title += Localization.Get("AchievementTrackAttended");
			} else if (Get<ProgressStore>().GetProgress() != null && Get<ProgressStore>().GetProgress().TryGetValue(achieveCounter.Tournament, out trackResult)) {
				var temp = Localization.Get("AchievementTrackValue");
				notification.Title += temp.Replace("%r%", trackResult.Rank.ToString());
			} else {
				notification.Title += Localization.Get("AchievementTrackAttended");
			}
			
			notification.Description = Localization.Get("AchievementTrackDesc");
			notification.Description = notification.Description.Replace("%t%", premiumTitle);
		}
		
		// Every title is wrapped in the AchievementNotification template through %a%; for an
		// unrecognised record type the title is still null, and Replace with null removes %a%.
		var temp2 = Localization.Get("AchievementNotification");
		temp2 = temp2.Replace("%a%", notification.Title);
		notification.Title = temp2;
		return notification;
	}
	
	/// <summary>
	/// Used for both directions: it takes the start from the dialog's current bounds, so a slide
	/// can begin from wherever the dialog is, and stores the total offset that OnUpdate scales each
	/// frame.
	/// </summary>
	private void SlideIn(Vector2 newPosition)
	{
		// Prepare slide in
		mCurrentPosition = new Vector2(CanvasDialog.GetBounds().x, CanvasDialog.GetBounds().y);
		mTargetPosition = newPosition;
		
		// Calculate
		mSpeed = mTargetPosition - mCurrentPosition;
		
		// Play
		mSliding = true;
	}
	
	private bool BeginNotification ()
	{
		if (mQueue.Count == 0) {
			return false;
		}
		
		mCurrentTime = -1;
		// Resetting the time means the first frame of a new entry sees no elapsed time, even after
		// a long gap.
		mAutoCloseTimer = AUTO_CLOSE_SECONDS;
		
		// Only QueueNotification(null) can put a null here; the else branch logs it and ends the
		// state.
		var currentAchieve = mQueue.Dequeue();
		
		// Check
		if (currentAchieve != null) {
			// Create
			if (GetScreenState() == null) {
				// The GUI loads only for the first entry; the start y and the off-screen position
				// are captured then and reused for every later entry.
				SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateNotificationPopup", null));
				GetScreenState().Show();
				
				// Save start pos
				mOrigMsgSize = CanvasDialog.GetBounds().y;
				
				// Save next pos
				mNextPosition = new Vector2(CanvasDialog.GetBounds().x, -CanvasDialog.GetBounds().height);
			}
			
			// Update pos
			float newY = mOrigMsgSize;
			// Example: a stored y of 20 and a showing ad 50 high give a resting y of 70.
			if (mAdMob != null && mAdMob.IsLoaded() && mAdMob.IsShowing() && mAdMob.ScreenHeight > 0) {
				newY += mAdMob.ScreenHeight;
			}
			
			// Set new pos
			mLastPosition = new Vector2(CanvasDialog.GetBounds().x, newY);
			
			// Set icon
			if (!string.IsNullOrEmpty(currentAchieve.IconPath)) {
				var icon = AssetStreaming.AssetBundleManager.LoadTrackedAsset(this, currentAchieve.IconPath) as Texture2D;
				ImageIcon.SetTexture(icon);
			}
			
			// Set texts
			LabelTitle.SetText(currentAchieve.Title);
			TextDesc.SetText(currentAchieve.Description);
			
			// Update
			CanvasDialog.RefreshLayout();
			
			// Reset
			CanvasDialog.SetX(mNextPosition.x);
			// Placed off-screen after the layout refresh, so each entry slides in from the same
			// spot.
			CanvasDialog.SetY(mNextPosition.y);
			
			// Slide in
			SlideIn(mLastPosition);
		} else {
			// Clean up
			Global.LogWarningCategory(LogCat.DEFAULT, "StateNotificationPopup: Notification is null", null);
			NextState();
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Called when a slide reaches its target; only arriving at mNextPosition (the slide-out) moves
	/// on to the next entry, while arriving at the shown position just stops sliding and leaves
	/// closing to the auto-close timer.
	/// </summary>
	private void CleanupCurrent(Vector2 pos)
	{
		// Stop
		mSliding = false;
		
		// Next notification
		if ((pos == mNextPosition) && !BeginNotification()) {
			// No elements left, close
			NextState();
		}
	}
}
}
