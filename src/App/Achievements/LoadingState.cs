/*
 * Drives the loading screen. On entry it shows an ad banner and fills the track artwork, name,
 * discipline bar and country flag from the user config and the track catalog. Unless a race is
 * already active, it also builds a list of hints. Each frame it shifts the hint and mode canvases
 * down by the banner height once after a banner is shown, and it swaps to a random hint every ten
 * seconds. Each hint shown is removed from the list and stored as the last hint in the config, so
 * the next build skips it. Leaving hides the banner, frees unused assets and stops the hint timer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using App.Controls;
using App.Flow;
using App.Globals;
using AssetStreaming;
using Geometry;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using RaceType = Magic.Game.Common.User.RaceType;
using User = Magic.Game.Common.User;

namespace App.Achievements {
	public class LoadingState: LoadingStatus {
		public const float                   HintIntervalSeconds = 10.0f;
		public Canvas                        CanvasHint;
		public Canvas                        CanvasMode;
		public Image                         ImageDiscipline;
		public Image                         ImageLoadingscreen;
		public Image                         ImageFlag;
		public Label                         LabelMode;
		public Label                         LabelTrack;
		public Text                          TextHint;
		public Text                          TextMode;
		private System.Random                random              = new System.Random();
		private AdMobPluginManager           adManager;
		/// <summary>
		/// Set by OnAdBannerShown and cleared once the canvases have been shifted, so the offset is
		/// applied only once per banner.
		/// </summary>
		private bool                         adjustForBanner     = false;
		private float                        hintTimer;
		private bool                         hintsActive         = false;
		private XmlGameUserConfig            config;
		private string                       modeKey;
		private string                       raceTypeKey;
		private List<LoadingHint>            hints;

		protected override
		void OnAdBannerShown() {
			base.OnAdBannerShown();
			adjustForBanner = true;
		}

		public
		override void OnExit() {
			base.OnExit();

			AssetBundleManager.DeleteUnusedAssets();

			Get<AdMobPluginManager>().SetVisible(false);
			
			adjustForBanner = false;
			hintsActive = false;
		}

		public
		override void OnEnter() {
			base.OnEnter();

			hintsActive = true;

			adManager = Get<AdMobPluginManager>();
			adManager.SetPosition(AdMobPluginManager.BannerState.Visible, AdMobPluginManager.HorizontalAlignment.Right);
			adManager.SetVisible(true);
			adManager.RequestNewAd();

			hintTimer = 0.0f;
			
			config = (XmlGameUserConfig)Get<UserConfigSection>().GetConfig();

			// Any mode other than DEFAULT counts as rowdy. RaceType 0 maps to Training, QUALIFYING
			// to Qualification and anything else to Tournament; these keys select the mode hints
			// and the mode label.
			modeKey = config.GameMode != User.GameMode.DEFAULT ? "ModeRowdy" : "ModeDefault";
			raceTypeKey = config.RaceType != 0 ? (RaceType)config.RaceType != RaceType.QUALIFYING ? "Tournament"
																							   : "Qualification"
											   : "Training";

			if(ImageLoadingscreen != null) {
				Texture2D img = AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Loading" + config.TrackName + ".jpg") as Texture2D;
				if(img != null) {
					ImageLoadingscreen.SetTexture(img);
				}
				LabelTrack.SetText(Localization.Get(LabelTrack.GetQualifiedId() + "." + config.TrackName));
				
				ImageDiscipline.isVisible = !CanvasCancelLoading.isVisible;
				// Only the track named Bcr_sg uses the SG bar; every other track uses DH.
				string discipline = (config.TrackName == "Bcr_sg") ? "SG" : "DH";
				img = AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/LoadingBar" + discipline + ".png") as Texture2D;
				ImageDiscipline.SetTexture(img);
				
				XmlAppEdition edition = Get<TrackCatalog>().Edition;
				XmlAppTrack xmlTrack = edition.GetTrack(config.TrackName);
				if(xmlTrack != null) {
					string country = edition.GetTrack(config.TrackName).Country;
					img = AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Flag" + country + ".png") as Texture2D;
				}
				
				if(img != null) {
					ImageFlag.SetTexture(img);
				}
			}
			
			// Hints are rebuilt only when no race is running; otherwise the hint list is left as
			// it was.
			if(!Get<RaceRunner>().IsActive()) {
				BuildHints();
			}
		}

		public
		override void OnUpdate() {
			base.OnUpdate();

			if(GetScreenState() != null) {
				ImageDiscipline.isVisible = !CanvasCancelLoading.isVisible;
			}
			
			// Waits until the banner has loaded and reports a positive height before shifting.
			if(adjustForBanner && adManager != null && adManager.IsLoaded() && GetScreenState() != null && adManager.ScreenHeight > 0) {
				CanvasHint.SetY(CanvasHint.GetBounds().y + adManager.ScreenHeight);
				CanvasMode.SetY(CanvasMode.GetBounds().y + adManager.ScreenHeight);
				
				adjustForBanner = false;
			}

			if(hintsActive) {
				hintTimer += Time.deltaTime;
				if(hintTimer >= HintIntervalSeconds) {
					hintTimer = 0.0f;
					// Passing -1 makes ShowHint pick a random remaining hint.
					ShowHint(-1);
				}
			}
		}

		private
		string FormatDate(DateTime date) {
			string language = Get<UserConfigSection>().GetConfig().Language;
			string culture = Get<TrackCatalog>().Edition.Culture;
			
			// Formats with the short general pattern of the culture chosen from the edition
			// culture and the user language.
			CultureInfo info = CultureMap.GetCulture(culture, language);
			return date.ToString("g", info);
		}

		private
		void BuildHints() {
			// Without a hint text control no list is built, and ShowHint then returns early.
			if(TextHint == null) {
				return;
			}
			
			hints = new List<LoadingHint>();

			string lastHint = config.LastLoadingHint;
			TrackSelectionMenu.TrackItem track = Get<TrackSelectionMenu>().SelectedTrack;
			
			int unseenIndex = -1;

			// General hints are the localization keys that match the hint control's id followed by
			// a number; they go on the hint canvas.
			List<KeyValuePair<string, string> > entries = Localization.FindEntries("^" + TextHint.GetQualifiedId() + ".\\d+");
			foreach(KeyValuePair<string, string> entry in entries) {
				// skip the hint shown last time
				if(lastHint == entry.Key) {
					continue;
				}
				
				LoadingHint hint = new LoadingHint(entry, false);
				hints.Add(hint);
			}
			
			// Mode hints share the prefix for the current mode and race type; the last segment of
			// the key decides whether a hint applies.
			entries = Localization.FindEntries("^StateLoading." + modeKey + "." + raceTypeKey);
			foreach(KeyValuePair<string, string> entry in entries) {
				if(lastHint == entry.Key) {
					continue;
				}

				LoadingHint hint = new LoadingHint(entry, true);

				bool show = true;
				int dot = hint.Key.LastIndexOf(".");
				string suffix = hint.Key.Substring(dot + 1, hint.Key.Length - dot - 1);
				// When the selected track has a tournament activator, keys ending in Bonus are
				// dropped and %time% becomes the qualification threshold; otherwise keys ending in
				// NonBonus are dropped.
				if(track != null && track.TournamentActivator != null) {
					if(suffix.Equals("Bonus")) {
						show = false;
					}
					int threshold = track.TournamentActivator.QualificationThreshold;
					
					// Treats the threshold as milliseconds: 83456 gives 83.456 s, which is 1
					// minute and 23.456 s, formatted as 1:23.456.
					float seconds = threshold / 1000.0f;
					int minutes = (int)(seconds / 60);
					seconds = seconds - minutes * 60;
					string time = minutes + ":" + seconds.ToString("00.000");
					hint.Text = hint.Text.Replace("%time%", time);
				}
				else {
					if(suffix.Equals("NonBonus")) {
						show = false;
					}
				}

				if(show) {
					hints.Add(hint);
					
					bool seen = config.SeenLoadingHints.Contains(entry.Key);
					if(!seen) {
						// Remembers the last unseen mode hint so it is shown first; -1 means none
						// and leads to a random pick.
						unseenIndex = hints.Count - 1;
					}
				}
			}

			// Tournament hints announce the next track with its localized name and its local start
			// date, and are added only if that track has a tournament activator.
			entries = Localization.FindEntries("StateLoading.TournamentHint." + modeKey);
			TrackSelectionMenu.TrackItem nextTrack = Get<TrackSelectionMenu>().FindNextTrack();
			if(nextTrack != null && nextTrack.TournamentActivator != null) {
				foreach(KeyValuePair<string, string> entry in entries) {
					if(lastHint == entry.Key) {
						continue;
					}
					
					LoadingHint hint = new LoadingHint(entry, false);
					hint.Text = hint.Text.Replace("%track%", Localization.Get(nextTrack.TrackName));
					
					hint.Text = hint.Text.Replace("%date%", FormatDate(nextTrack.TournamentActivator.LocalStartDate));
					hints.Add(hint);
				}
			}
			
			ShowHint(unseenIndex);
		}

		private
		void ShowHint(int index = -1) {
			// With an empty or unbuilt list nothing changes, so after every hint has been used the
			// last one stays on screen.
			if(hints == null || hints.Count == 0) {
				return;
			}

			if(index < 0) {
				index = random.Next(0, hints.Count);
			}

			LoadingHint hint = hints[index];
			// Exactly one of the two canvases is visible, depending on the hint kind.
			CanvasMode.isVisible = hint.IsModeHint;
			CanvasHint.isVisible = !CanvasMode.isVisible;

			if(hint.IsModeHint) {
				// Showing a mode hint marks it as seen, so later builds no longer prefer it as the
				// first hint.
				if(!config.SeenLoadingHints.Contains(hint.Key)) {
					config.SeenLoadingHints.Add(hint.Key);
				}
				
				string raceType = Localization.Get(raceTypeKey);
				
				TrackSelectionMenu menu = Get<TrackSelectionMenu>();
				bool bonus = false;
				if(menu.SelectedTrack != null) {
					bonus = menu.SelectedTrack.IsBonus;
				}
				
				// For bonus tracks or non-default modes, any race other than Training is labelled
				// Online instead of with its race type.
				if(bonus || config.GameMode != User.GameMode.DEFAULT) {
					if(config.RaceType != 0) {
						raceType = Localization.Get("Online");
					}
				}

				LabelMode.SetText(Localization.Get(modeKey) + " - " + raceType);
				
				TextMode.SetText(hint.Text);
			}
			else {
				TextHint.SetText(hint.Text);
			}
			
			config.LastLoadingHint = hints[index].Key;
			// Removing the hint keeps it from repeating during this load.
			hints.RemoveAt(index);
		}

		private
		struct LoadingHint {
			public string Key;
			public bool   IsModeHint;
			public string Text;

			public LoadingHint(KeyValuePair<string, string> entry, bool isModeHint) {
				Key = entry.Key;
				Text = entry.Value;
				IsModeHint = isModeHint;
			}
		}
	}
}
