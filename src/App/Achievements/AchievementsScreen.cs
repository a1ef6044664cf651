/*
 * Builds and runs a paged achievements screen. On entry it gathers config and repository data and
 * queues a network transfer when data is missing; it builds the pages only once that data is
 * ready. BuildPages merges collectible, track and triggered entries into one item list, cuts it
 * into pages by cloning a template canvas, and wraps each page in an AchievementGroup that a
 * horizontal swipe animator scrolls through. Releasing a tap on a page image selects an item
 * through ShowItem, which fills the detail image and texts according to the record type.
 * Tournament entries also show four level images, and a click on one of them goes through
 * ShowLevelAt. The nested matcher classes hold the values each LINQ lookup compares against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using App.Requests;
using App.Flow;
using Configuration;
using Client.Network;
using LightmapTransfer;
using App.Globals;
using Geometry;
using AssetStreaming;
using App.Registration;

using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Achievements
{
	public class AchievementsScreen : ServiceLocator
	{
		/// <summary>
		/// Flat list of every item in page order: collectibles first, then tracks, then triggered.
		/// Each group holds a GetRange slice of it.
		/// </summary>
		protected List<AchievementItem> achievementItems;

		public Canvas CanvasAchievements;

		public Canvas CanvasContent;

		public Canvas CanvasLevels;

		public Canvas CanvasSwipe;

		public Canvas CanvasSwipeContent;

		public Image ImageDetail;

		public Image ImageLevelB;

		public Image ImageLevelD;

		public Image ImageLevelG;

		public Image ImageLevelS;

		/// <summary>
		/// Recentred on selectedImage every frame in OnUpdate. A null value just skips that step.
		/// </summary>
		[Platform(new MagicPlatform[]
		{
		})]
		public Image ImageSelector;

		/// <summary>
		/// Sits over the chosen level image, and its visibility follows CanvasLevels. When it is
		/// null, OnUpdate ignores clicks on the level images.
		/// </summary>
		[Platform(new MagicPlatform[]
		{
		})]
		public Image ImageSelectorSmall;
		/// <summary>
		/// Page in view. BuildPages sets it to the first page and OnSwipeIndexChanged moves it.
		/// HandlePointer and ShowItem index into its Images.
		/// </summary>
		protected AchievementGroup currentGroup;
		protected AchievementItem selectedItem;
		/// <summary>
		/// Unlocked result that ApplyItemImage returned for ImageDetail, written by ShowItem and
		/// ShowLevelAt.
		/// </summary>
		protected bool isSelectedUnlocked;
		/// <summary>
		/// Number of Image controls in the template canvas, which is also the number of items per
		/// page.
		/// </summary>
		protected int itemsPerPage;

		/// <summary>
		/// Order B, S, G, D. The position in this list is the index that ShowLevelAt matches
		/// against a config level's Index.
		/// </summary>
		protected List<Image> levelImages;

		protected AchievementManager repository;

		protected Image selectedImage;

		protected SwipeAnimator swipeNavigator;

		protected List<AchievementGroup> groups;

		protected XmlAppSectionAchievements achievementConfig;

		public Text TextDescription;

		public Text TextName;

		public Text TextValue;

		/// <summary>
		/// Tint alpha for unlocked images. dimmedAlpha below is used for locked ones.
		/// </summary>
		protected static float selectedAlpha = 1f;

		protected static float dimmedAlpha = 0.3f;

		/// <summary>
		/// Reacts only to StateNetworkTransfer messages. After a transfer ends, completed commands
		/// go to the repository, and a config command's entries become PendingCommands, the
		/// WeatherWindow list used for targets. SetupScreen runs for every such message, including
		/// while the transfer is still in progress.
		/// </summary>
		public override void HandleMessage(GameMessage message)
		{
			base.HandleMessage(message);
			StateNetworkTransfer transfer = message as StateNetworkTransfer;
			if (transfer != null)
			{
				if (!transfer.IsTransferring)
				{
					this.repository.OnCommandCompleted(transfer);
					GetAchievementConfigCommand command = transfer.FindCommand<GetAchievementConfigCommand>();
					if (command != null)
					{
						this.repository.PendingCommands = command.ConfigEntries;
					}
				}
				this.SetupScreen();
			}
		}

		/// <summary>
		/// The repository and config must be set before RequestData, because it reads
		/// PendingCommands and the page builders read both.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			this.isPersistent = true;
			this.repository = ServiceLocator.Get<AchievementManager>();
			this.achievementConfig = Configuration.AppConfig.GetSection<XmlAppSectionAchievements>();
			this.RequestData();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			// Nothing is updated while the screen is transitioning.
			if (this.IsTransitioning())
			{
				return;
			}
			// The swipe animator only advances while the page content is visible.
			if (this.swipeNavigator != null && this.CanvasContent != null && this.CanvasContent.isVisible)
			{
				this.swipeNavigator.Update();
			}
			// Centring subtracts half the selector size. For example, an image centre of (200,100)
			// with a 64x64 selector puts it at (168,68).
			if (this.selectedImage != null)
			{
				Vector2 center = this.selectedImage.GetCenter();
				if (this.ImageSelector != null)
				{
					this.ImageSelector.SetX(center.x - this.ImageSelector.GetBounds().width * 0.5f);
					this.ImageSelector.SetY(center.y - this.ImageSelector.GetBounds().height * 0.5f);
				}
			}
			if (this.ImageSelectorSmall != null && this.GetScreenState() != null)
			{
				// On left-button release, the level image under the cursor is hit-tested. If the
				// selector already sits on it, the loop breaks without reshowing. Otherwise the
				// selector moves and ShowLevelAt gets that image's list position.
				if (Input.GetMouseButtonUp(0))
				{
					for (int i = 0; i < this.levelImages.Count; i++)
					{
						Image image = this.levelImages[i];
						if (image.ContainsPoint(Control.GetCursorPosition()))
						{
							Vector2 imageCenter = image.GetCenter();
							Rect rect = this.ImageSelectorSmall.GetBounds();
							Vector2 currentPosition = new Vector2(rect.x, this.ImageSelectorSmall.GetBounds().y);
							Vector2 targetPosition = new Vector2(imageCenter.x - this.ImageSelectorSmall.GetBounds().width * 0.5f, imageCenter.y - this.ImageSelectorSmall.GetBounds().height * 0.5f);
							if (targetPosition == currentPosition)
							{
								break;
							}
							this.ImageSelectorSmall.SetX(targetPosition.x);
							this.ImageSelectorSmall.SetY(targetPosition.y);
							this.ShowLevelAt(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Serves as the swipe animator's Released callback. Index i into currentGroup.Images also
		/// indexes currentGroup.items, because both follow page order. Images that FillPage hid are
		/// skipped.
		/// </summary>
		protected virtual void HandlePointer(Control control, Vector2 position)
		{
			for (int i = 0; i < this.currentGroup.Images.Count; i++)
			{
				Image image = this.currentGroup.Images[i];
				if (!image.isVisible)
				{
					continue;
				}
				if (image.GetBounds().Contains(position))
				{
					this.ShowItem(this.currentGroup.items[i], i, false);
				}
			}
		}

		/// <summary>
		/// Drops the last character of the icon name and appends a level letter. For example,
		/// "MedalX1" becomes "Gui/Textures/MedalXB.png", and likewise for S, G and D. item.icon
		/// must be non-null here.
		/// </summary>
		protected virtual void LoadLevelTextures(AchievementItem item)
		{
			string name = item.icon.name.Substring(0, item.icon.name.Length - 1);
			this.ImageLevelB.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/" + name + "B.png") as Texture2D);
			this.ImageLevelS.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/" + name + "S.png") as Texture2D);
			this.ImageLevelG.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/" + name + "G.png") as Texture2D);
			this.ImageLevelD.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/" + name + "D.png") as Texture2D);
		}

		/// <summary>
		/// Runs as the layout callback. It places the pages side by side at i times their width, so
		/// a width of 800 gives 0, 800, 1600. It then reactivates the swipe and snaps to the first
		/// page, which requires at least one group.
		/// </summary>
		protected void ResetSwipeLayout()
		{
			for (int i = 0; i < this.groups.Count; i++)
			{
				Canvas canvas = this.groups[i].Canvas;
				canvas.SetX(i * canvas.GetBounds().width);
			}
			this.swipeNavigator.Activate();
			this.swipeNavigator.SnapToContent(this.groups[0].Canvas);
		}

		/// <summary>
		/// Resets the repository for the new player, then either starts a transfer or rebuilds the
		/// screen at once.
		/// </summary>
		public void Refresh()
		{
			this.repository.OnPlayerChanged();
			this.RequestData();
		}

		/// <summary>
		/// Order matters. Pages are built before the swipe animator exists, and layout is invoked
		/// only afterwards, because ResetSwipeLayout is the layout callback and calls into
		/// swipeNavigator. Showing the first item requires achievementItems to be non-empty.
		/// </summary>
		protected virtual void SetupScreen()
		{
			base.SetScreenState((ScreenState)GuiReader.LoadGui(this, "StateGameAchievements", null));
			((Control)GetScreenState()).LayoutChanged = new Action(this.ResetSwipeLayout);
			this.levelImages = new List<Image>();
			this.levelImages.Add(this.ImageLevelB);
			this.levelImages.Add(this.ImageLevelS);
			this.levelImages.Add(this.ImageLevelG);
			this.levelImages.Add(this.ImageLevelD);
			this.BuildPages();
			this.swipeNavigator = new SwipeAnimator(this.CanvasSwipe, SwipeBase.SwipeAxis.Horizontal, SwipeAnimator.SnapAlignment.Center);
			this.swipeNavigator.IndexChanged = new Action<int, int>(this.OnSwipeIndexChanged);
			this.swipeNavigator.Released = new Action<Control, Vector2>(this.HandlePointer);
			this.swipeNavigator.AutoSnap = false;
			this.swipeNavigator.ScaleOnDrag = false;
			this.GetScreenState().InvokeLayout();
			this.ShowItem(this.achievementItems[0], 0, false);
			this.SetSelectedImage(this.currentGroup, 0);
		}

		protected virtual void SetSelectedImage(AchievementGroup group, int index)
		{
			this.selectedImage = group.Images[index];
		}

		/// <summary>
		/// Uses the same centring rule as the large selector: centre minus half of the selector's
		/// width and height.
		/// </summary>
		protected virtual void UpdateSelectorPosition(Image image)
		{
			Vector2 center = image.GetCenter();
			if (this.ImageSelectorSmall != null)
			{
				this.ImageSelectorSmall.SetX(center.x - this.ImageSelectorSmall.GetBounds().width * 0.5f);
				this.ImageSelectorSmall.SetY(center.y - this.ImageSelectorSmall.GetBounds().height * 0.5f);
			}
		}

		/// <summary>
		/// Only the alpha of the tint changes; the colour channels are kept.
		/// </summary>
		protected virtual void ApplyImageAlpha(Image image, AchievementItem item, bool unlocked)
		{
			image.tintColor.a = ((!unlocked) ? dimmedAlpha : selectedAlpha);
		}

		/// <summary>
		/// Returns early when the same item is selected again, unless force is set. A negative
		/// index or force leaves selectedImage as it is. The texts are then filled by one of three
		/// branches, chosen by the record's type.
		/// </summary>
		protected virtual void ShowItem(AchievementItem item, int index, bool force = false)
		{
			if (!force && this.selectedItem == item)
			{
				return;
			}
			if (!force && index >= 0)
			{
				this.selectedImage = this.currentGroup.Images[index];
			}
			this.selectedItem = item;
			this.isSelectedUnlocked = this.ApplyItemImage(this.ImageDetail, item);
			// Level images appear only for tournament entries, and the small selector follows
			// them.
			this.CanvasLevels.isVisible = (item.record is AchievementTournamentEntry);
			if (this.ImageSelectorSmall != null)
			{
				this.ImageSelectorSmall.isVisible = this.CanvasLevels.isVisible;
			}
			if (item.record is AchievementTrackEntry)
			{
				AchievementTrackEntry trackEntry = item.record as AchievementTrackEntry;
				string key = ServiceLocator.Get<TrackCatalog>().GetTrackName(Convert.ToInt32(trackEntry.Track));
				string trackName = Localization.Get(key);
				this.TextName.SetText(trackName);
				string description = Localization.Get("AchievementTrackDesc");
				description = description.Replace("%t%", trackName);
				this.TextDescription.SetText(description);
				string valueText = Localization.Get("AchievementTrackValue");
				ProgressValue progress;
				// A stored progress for the entry's tournament fills %r% with its rank. Otherwise
				// an available item shows the progress text and a locked one shows "?".
				if (ServiceLocator.Get<ProgressStore>().GetProgress() != null && ServiceLocator.Get<ProgressStore>().GetProgress().TryGetValue(trackEntry.Tournament, out progress))
				{
					valueText = valueText.Replace("%r%", progress.Rank.ToString());
				}
				else if (item.isAvailable)
				{
					valueText = Localization.Get("AchievementTrackProgress");
				}
				else
				{
					valueText = valueText.Replace("%r%", "?");
				}
				this.TextValue.SetText(valueText);
			}
			else if (item.record is AchievementTournamentEntry)
			{
				// The level is saved and restored because ShowCollectionDetail rewrites level 54
				// to 40 on the record itself. Restoring it lets later reads of this record see its
				// stored level.
				AchievementTournamentEntry entry = item.record as AchievementTournamentEntry;
				int level = entry.Level;
				this.ShowCollectionDetail(item);
				entry.Level = level;
				Image image = this.ImageLevelB;
				this.LoadLevelTextures(item);
				int levelId = Convert.ToInt32(entry.Level);
				// All four level images are dimmed first. Unless the level is 54, each is then lit
				// when levelId reaches its threshold, so 42 lights B, S and G and leaves D dimmed.
				// The 54 check matters because 54 passes every threshold and would otherwise light
				// all four.
				if (!force)
				{
					this.ApplyLevelImageAlpha(this.ImageLevelB, item, false);
					this.ApplyLevelImageAlpha(this.ImageLevelS, item, false);
					this.ApplyLevelImageAlpha(this.ImageLevelG, item, false);
					this.ApplyLevelImageAlpha(this.ImageLevelD, item, false);
					if (levelId != 54)
					{
						this.ApplyLevelImageAlpha(this.ImageLevelB, item, levelId >= 40);
						this.ApplyLevelImageAlpha(this.ImageLevelS, item, levelId >= 41);
						this.ApplyLevelImageAlpha(this.ImageLevelG, item, levelId >= 42);
						this.ApplyLevelImageAlpha(this.ImageLevelD, item, levelId >= 43);
					}
				}
				// Levels 41, 42 and 43 move the selector to S, G or D. Any other level, including
				// 40 and 54, leaves it on B.
				if (entry.Level == 41)
				{
					image = this.ImageLevelS;
				}
				else if (entry.Level == 42)
				{
					image = this.ImageLevelG;
				}
				else if (entry.Level == 43)
				{
					image = this.ImageLevelD;
				}
				this.UpdateSelectorPosition(image);
			}
			else
			{
				// Name and description keys append the record id to the prefix. The hint key is
				// the same for every item and is added after a space only when it has text. The
				// value shows appId followed by " x".
				string prefix = "AchievementTri";
				this.TextName.SetText(Localization.Get(prefix + item.record.id.ToString()));
				string description = Localization.Get(prefix + "Desc" + item.record.id.ToString());
				string hint = Localization.GetOrDefault(prefix + "Hint", string.Empty);
				if (!string.IsNullOrEmpty(hint))
				{
					description = description + " " + hint;
				}
				this.TextDescription.SetText(description);
				this.TextValue.SetText(item.record.appId + " x");
			}
		}

		/// <summary>
		/// Uses the same alpha rule as ApplyImageAlpha, as a separate virtual that applies only to
		/// the level images.
		/// </summary>
		protected virtual void ApplyLevelImageAlpha(Image image, AchievementItem item, bool unlocked)
		{
			image.tintColor.a = ((!unlocked) ? dimmedAlpha : selectedAlpha);
		}

		/// <summary>
		/// Shows one level of the selected tournament entry without changing selectedItem. For an
		/// available item it uses the repository entry with the same id, weather and level id, or
		/// builds one from the selected record. For a locked item it builds an entry with appId,
		/// track and tournament set to 0. A null icon gives an empty texture prefix.
		/// </summary>
		protected virtual void ShowLevelAt(int index)
		{
			if (this.selectedItem.record is AchievementTournamentEntry)
			{
				AchievementLevelMatcher matcher = new AchievementLevelMatcher();
				matcher.achievement = (this.selectedItem.record as AchievementTournamentEntry);
				matcher.levelIndex = index;
				matcher.level = this.achievementConfig.Levels.FirstOrDefault(new Func<XmlAppAchievementLevel, bool>(matcher.MatchesLevelIndex));
				if (matcher.level != null)
				{
					bool isAvailable = this.selectedItem.isAvailable;
					int levelId = Convert.ToInt32(matcher.level.Id);
					AchievementTournamentEntry entry;
					if (isAvailable)
					{
						entry = this.repository.GetCollectibleAchievements().FirstOrDefault(new Func<AchievementTournamentEntry, bool>(matcher.MatchesAchievement));
						if (entry == null)
						{
							entry = new AchievementTournamentEntry(Convert.ToInt32(matcher.achievement.id), matcher.achievement.appId, levelId, matcher.achievement.WeatherId, matcher.achievement.Track, matcher.achievement.Tournament);
						}
					}
					else
					{
						entry = new AchievementTournamentEntry(Convert.ToInt32(matcher.achievement.id), 0, levelId, matcher.achievement.WeatherId, 0, 0);
					}
					string prefix = string.Empty;
					if (this.selectedItem.icon != null)
					{
						prefix = this.selectedItem.icon.name.Substring(0, this.selectedItem.icon.name.Length - 1);
					}
					AchievementItem levelItem = new AchievementItem(prefix, matcher.level.Icon, entry, isAvailable);
					this.isSelectedUnlocked = this.ApplyItemImage(this.ImageDetail, levelItem);
					this.ShowCollectionDetail(levelItem);
				}
			}
		}

		/// <summary>
		/// Level 54 is rewritten to 40 on the record before the lookup, so both the matching
		/// WeatherWindow and the level name use 40. Keys have the form prefix + id + "_" + weather.
		/// Text placeholders take the window's To: %c% raw, %m% and %km% scaled by 0.001 to two
		/// decimals, and %t% as a time. For example, To=12500 gives "12500", "12.50" and "0:00:12".
		/// </summary>
		protected virtual void ShowCollectionDetail(AchievementItem item)
		{
			CollectionMatcher matcher = new CollectionMatcher();
			matcher.achievement = (item.record as AchievementTournamentEntry);
			string prefix = "AchievementColl";
			if (matcher.achievement.Level == 54)
			{
				matcher.achievement.Level = 40;
			}
			WeatherWindow window = this.repository.PendingCommands.FirstOrDefault(new Func<WeatherWindow, bool>(matcher.MatchesEntry));
			string levelName = Localization.Get("AchievementLevel" + matcher.achievement.Level);
			this.TextName.SetText(string.Concat(new string[]
			{
				Localization.Get(string.Concat(new object[]
				{
					prefix,
					matcher.achievement.id,
					"_",
					matcher.achievement.WeatherId
				})),
				" ",
				levelName
			}));
			string description = Localization.Get(string.Concat(new object[]
			{
				prefix,
				"Desc",
				matcher.achievement.id,
				"_",
				matcher.achievement.WeatherId
			}));
			// With no matching window in PendingCommands, a window is built from the record's own
			// fields so the placeholders still get a value.
			if (window == null)
			{
				window = new WeatherWindow(matcher.achievement.id, matcher.achievement.Level, matcher.achievement.WeatherId, matcher.achievement.Track, matcher.achievement.Tournament);
			}
			int target = window.To;
			description = description.Replace("%c%", target.ToString());
			description = description.Replace("%m%", (target * 0.001f).ToString("0.00"));
			description = description.Replace("%km%", (target * 0.001f).ToString("0.00"));
			description = description.Replace("%t%", this.FormatTime(target));
			this.TextDescription.SetText(description);
			string valueText = Localization.Get(string.Concat(new object[]
			{
				prefix,
				"Value",
				matcher.achievement.id,
				"_",
				matcher.achievement.WeatherId
			}));
			// The value line uses the same four placeholders, filled from the record's appId
			// instead of the target.
			valueText = valueText.Replace("%c%", matcher.achievement.appId.ToString());
			valueText = valueText.Replace("%m%", (matcher.achievement.appId * 0.001f).ToString("0.00"));
			valueText = valueText.Replace("%km%", (matcher.achievement.appId * 0.001f).ToString("0.00"));
			valueText = valueText.Replace("%t%", this.FormatTime(matcher.achievement.appId));
			this.TextValue.SetText(valueText);
		}

		/// <summary>
		/// Keeps currentGroup in step with the page the swipe settled on.
		/// </summary>
		private void OnSwipeIndexChanged(int index, int previousIndex)
		{
			this.currentGroup = this.groups[index];
		}

		/// <summary>
		/// Converts milliseconds to h:mm:ss, truncating parts of a second; hours are not padded.
		/// For example, 3725400 becomes 3725 s, then 62 min, then 1 h, leaving 2 min and 5 s, so
		/// "1:02:05".
		/// </summary>
		private string FormatTime(int milliseconds)
		{
			int seconds = (int)((float)milliseconds * 0.001f);
			int minutes = seconds / 60;
			int hours = minutes / 60;
			minutes -= hours * 60;
			seconds -= hours * 3600 + minutes * 60;
			return string.Concat(new object[]
			{
				hours,
				":",
				minutes.ToString("00"),
				":",
				seconds.ToString("00")
			});
		}

		/// <summary>
		/// Items are collected first because the page count depends on them. For example, 23 items
		/// with 10 images per page give ceil(2.3) = 3 pages. The template canvas is hidden, and
		/// each page is a filled clone named "Content" + i.
		/// </summary>
		private void BuildPages()
		{
			this.achievementItems = new List<AchievementItem>();
			this.AddCollectibles();
			this.AddTracks();
			this.AddTriggered();
			this.groups = new List<AchievementGroup>();
			this.itemsPerPage = this.CanvasAchievements.GetAllControlsByType<Image>().Count;
			int pageCount = Mathf.CeilToInt((float)this.achievementItems.Count / (float)this.itemsPerPage);
			this.CanvasAchievements.isVisible = false;
			for (int i = 0; i < pageCount; i++)
			{
				Canvas canvas = (Canvas)this.CanvasAchievements.Clone(true);
				this.FillPage(canvas, i, this.itemsPerPage);
				this.CanvasSwipeContent.AddChild(canvas);
				canvas.isVisible = true;
				canvas.SetId("Content" + i);
				int start = this.itemsPerPage * i;
				// The last page gets the remainder. With 23 items and 10 per page, page 2 starts
				// at 20, and 30 >= 23 gives a count of 3.
				int count = (start + this.itemsPerPage >= this.achievementItems.Count) ? (this.achievementItems.Count - start) : this.itemsPerPage;
				AchievementGroup group = new AchievementGroup();
				group.Canvas = canvas;
				group.items = this.achievementItems.GetRange(start, count);
				group.Images = new List<Image>(canvas.GetAllControlsByType<Image>());
				group.radioButtons = new List<RadioButton>(canvas.GetAllControlsByType<RadioButton>());
				this.groups.Add(group);
			}
			// Needs at least one item. With none, pageCount is 0 and groups stays empty.
			this.currentGroup = this.groups[0];
		}

		/// <summary>
		/// Each configured collectible is matched to a repository entry by id text and weather.
		/// Config must list levels with Ids "54" and "40", plus every level a found entry carries,
		/// because level.Id is read without a null check.
		/// </summary>
		private void AddCollectibles()
		{
			foreach (XmlAppCollectibleAchievement collectible in this.achievementConfig.Collectibles)
			{
				CollectibleMatcher matcher = new CollectibleMatcher();
				matcher.idText = collectible.Id;
				matcher.weather = collectible.Weather;
				matcher.achievement = this.repository.GetCollectibleAchievements().FirstOrDefault(new Func<AchievementTournamentEntry, bool>(matcher.MatchesIdAndWeather));
				bool isAvailable = true;
				XmlAppAchievementLevel level = this.achievementConfig.Levels.FirstOrDefault((XmlAppAchievementLevel m) => m.Id.Equals(54.ToString()));
				XmlAppAchievementLevel firstLevel = this.achievementConfig.Levels.FirstOrDefault((XmlAppAchievementLevel m) => m.Id.Equals(40.ToString()));
				if (matcher.achievement != null)
				{
					level = this.achievementConfig.Levels.FirstOrDefault(new Func<XmlAppAchievementLevel, bool>(matcher.MatchesLevelId));
				}
				else
				{
					// A missing entry becomes a locked entry with appId 0 at the level-54 id.
					isAvailable = false;
					int levelId = Convert.ToInt32(level.Id);
					matcher.achievement = new AchievementTournamentEntry(Convert.ToInt32(matcher.idText), 0, levelId, matcher.weather, 0, 0);
				}
				// The icon suffix is the level's icon, except that level 54 borrows level 40's
				// icon.
				string icon = (!level.Id.Equals(54.ToString())) ? level.Icon : firstLevel.Icon;
				AchievementItem item = new AchievementItem(collectible.Icon, icon, matcher.achievement, isAvailable);
				this.achievementItems.Add(item);
			}
		}

		/// <summary>
		/// Each track name is turned into an id through TrackCatalog, and all repository tournament
		/// entries on that track are gathered. With none, a locked entry is made with -1 ids and
		/// the "MedalRankingNotstarted" icon.
		/// </summary>
		private void AddTracks()
		{
			foreach (XmlAppAchievementTrack track in this.achievementConfig.Tracks)
			{
				string name = track.Name;
				string trackId = ServiceLocator.Get<TrackCatalog>().GetTrackId(name).ToString();
				TrackMatcher trackMatcher = new TrackMatcher();
				trackMatcher.trackId = trackId;
				List<AchievementTrackEntry> list = this.repository.GetTournamentAchievements().FindAll(new Predicate<AchievementTrackEntry>(trackMatcher.MatchesTrackId));
				AchievementTrackEntry entry = (list.Count <= 0) ? null : list[0];
				bool isAvailable = true;
				string icon = "MedalRankingNotstarted";
				if (entry != null)
				{
					TournamentRankMatcher rankMatcher = new TournamentRankMatcher();
					rankMatcher.rankingId = entry.id;
					XmlAppTournamentAchievement bestTournament = this.achievementConfig.Tournaments.FirstOrDefault(new Func<XmlAppTournamentAchievement, bool>(rankMatcher.MatchesRankingId));
					// With several entries, the one whose config tournament has the lowest Ranking
					// value wins. For example, rankings 3 and 1 pick the entry ranked 1. If no
					// config tournament matches, the item stays available with the not-started
					// icon.
					if (list.Count > 1)
					{
						foreach (AchievementTrackEntry candidate in list)
						{
							TournamentIdMatcher idMatcher = new TournamentIdMatcher();
							idMatcher.tournamentId = candidate.id.ToString();
							XmlAppTournamentAchievement tournament = this.achievementConfig.Tournaments.FirstOrDefault(new Func<XmlAppTournamentAchievement, bool>(idMatcher.MatchesTournamentId));
							if (tournament != null && (bestTournament == null || tournament.Ranking < bestTournament.Ranking))
							{
								entry = candidate;
								bestTournament = tournament;
							}
						}
					}
					if (bestTournament != null)
					{
						icon = bestTournament.Icon;
					}
				}
				else
				{
					isAvailable = false;
					entry = new AchievementTrackEntry(-1, 0, -1, Convert.ToInt32(trackMatcher.trackId), -1);
				}
				AchievementItem item = new AchievementItem(icon, string.Empty, entry, isAvailable);
				this.achievementItems.Add(item);
			}
		}

		/// <summary>
		/// The config is looked up again by the same id to take its icon. A missing repository
		/// record becomes a locked record whose appId is 1 if the offline profile holds the
		/// trigger, otherwise 0.
		/// </summary>
		private void AddTriggered()
		{
			foreach (XmlAppTriggeredAchievement triggered in this.achievementConfig.Triggereds)
			{
				TriggeredMatcher matcher = new TriggeredMatcher();
				matcher.triggerId = triggered.Id;
				TriggeredAchievementRecord record = this.repository.GetTriggeredAchievements().FirstOrDefault(new Func<TriggeredAchievementRecord, bool>(matcher.MatchesTriggeredRecord));
				bool isAvailable = true;
				string icon = string.Empty;
				XmlAppTriggeredAchievement config = this.achievementConfig.Triggereds.FirstOrDefault(new Func<XmlAppTriggeredAchievement, bool>(matcher.MatchesTriggerId));
				if (config != null)
				{
					icon = config.Icon;
				}
				if (record == null)
				{
					isAvailable = false;
					bool hasTriggered = ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile().Achievements.HasTriggeredAchievement(Convert.ToInt32(matcher.triggerId));
					record = new TriggeredAchievementRecord(Convert.ToInt32(matcher.triggerId), (!hasTriggered) ? 0 : 1);
				}
				AchievementItem item = new AchievementItem(icon, string.Empty, record, isAvailable);
				this.achievementItems.Add(item);
			}
		}

		/// <summary>
		/// A non-default profile queues a config fetch when PendingCommands is empty, plus any
		/// commands the repository creates. A default profile queues only an offline config fetch
		/// with error mode on. If anything was queued, the transfer state becomes a child and
		/// HandleMessage builds the screen later; otherwise it is built immediately.
		/// </summary>
		private void RequestData()
		{
			bool isRegistered = !ServiceLocator.Get<ProfileManager>().GetCurrentProfile().IsDefaultProfile;
			bool needsTransfer = false;
			if (isRegistered)
			{
				if (this.repository.PendingCommands.Count == 0)
				{
					ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommand(new GetAchievementConfigCommand());
					needsTransfer = true;
				}
				List<ClientCommand> list = this.repository.CreateCommands();
				if (list.Count > 0)
				{
					ServiceLocator.Get<StateNetworkTransfer>().EnqueueCommands(list);
					needsTransfer = true;
				}
			}
			else if (this.repository.PendingCommands.Count == 0)
			{
				ServiceLocator.Get<StateNetworkTransfer>().EnqueueOfflineCommand(new GetAchievementConfigCommand());
				ServiceLocator.Get<StateNetworkTransfer>().isErrorMode = true;
				needsTransfer = true;
			}
			if (needsTransfer)
			{
				this.AddChild(ServiceLocator.Get<StateNetworkTransfer>());
				return;
			}
			this.SetupScreen();
		}

		/// <summary>
		/// Sets the texture, dims or brightens the image, and returns whether the item counts as
		/// unlocked. A null record leaves alpha untouched and returns false.
		/// </summary>
		private bool ApplyItemImage(Image image, AchievementItem item)
		{
			image.SetTexture(item.icon);
			AchievementRecord record = item.record;
			if (record == null)
			{
				return false;
			}
			// A tournament entry is unlocked when its appId reaches the matching window's To; for
			// example, 12000 against 10000 is unlocked. Level 54, or no matching window, counts as
			// locked.
			if (record is AchievementTournamentEntry)
			{
				CollectionEntryMatcher matcher = new CollectionEntryMatcher();
				matcher.achievement = (record as AchievementTournamentEntry);
				WeatherWindow window = this.repository.PendingCommands.FirstOrDefault(new Func<WeatherWindow, bool>(matcher.MatchesLevelEntry));
				if (window != null)
				{
					int levelId = Convert.ToInt32(matcher.achievement.Level);
					if (levelId == 54)
					{
						this.ApplyImageAlpha(image, item, false);
						return false;
					}
					this.ApplyImageAlpha(image, item, record.appId >= window.To);
					return record.appId >= window.To;
				}
				else
				{
					this.ApplyImageAlpha(image, item, false);
				}
				return false;
			}
			// Triggered records count as unlocked when the offline profile holds them or appId >
			// 0. Every other record type needs only appId > 0.
			if (record is TriggeredAchievementRecord)
			{
				bool hasTriggered = ServiceLocator.Get<OfflineProfileService>().GetPlayerProfile().Achievements.HasTriggeredAchievement(record.id);
				this.ApplyImageAlpha(image, item, hasTriggered || record.appId > 0);
				return hasTriggered || record.appId > 0;
			}
			this.ApplyImageAlpha(image, item, record.appId > 0);
			return record.appId > 0;
		}

		/// <summary>
		/// Assigns items in order, starting at pageIndex * pageSize. Images past the end of the
		/// list are hidden together with the radio button at the same position. Radio buttons are
		/// paired with images by index only when the canvas has any.
		/// </summary>
		private void FillPage(Canvas canvas, int pageIndex, int pageSize)
		{
			int itemIndex = pageIndex * pageSize;
			List<Image> images = canvas.GetAllControlsByType<Image>().ToList<Image>();
			List<RadioButton> radioButtons = canvas.GetAllControlsByType<RadioButton>().ToList<RadioButton>();
			for (int i = 0; i < images.Count; i++)
			{
				Image image = images[i];
				RadioButton radioButton = null;
				if (radioButtons.Count > 0)
				{
					radioButton = radioButtons[i];
				}
				if (itemIndex < this.achievementItems.Count)
				{
					AchievementItem item = this.achievementItems[itemIndex++];
					this.ApplyItemImage(image, item);
				}
				else
				{
					image.isVisible = false;
					if (radioButton != null)
					{
						radioButton.isVisible = false;
					}
				}
			}
		}

		/// <summary>
		/// The texture loads at construction from "Gui/Textures/" + prefix + suffix + ".png" and is
		/// tracked under the screen instance that ServiceLocator returns. The as cast leaves icon
		/// null if the asset is not a Texture2D.
		/// </summary>
		public class AchievementItem
		{
			public AchievementRecord record;

			public string prefix;

			public string suffix;

			public bool isAvailable;

			public Texture2D icon;

			public AchievementItem(string prefix, string suffix, AchievementRecord record, bool isAvailable)
			{
				this.prefix = prefix;
				this.suffix = suffix;
				this.icon = (AssetBundleManager.LoadTrackedAsset(ServiceLocator.Get<AchievementsScreen>(), "Gui/Textures/" + this.prefix + this.suffix + ".png") as Texture2D);
				this.record = record;
				this.isAvailable = isAvailable;
			}
		}

		/// <summary>
		/// One swipe page. items and Images are both in page order, so one index addresses both.
		/// </summary>
		protected class AchievementGroup
		{
			public List<AchievementItem> items = null;

			public Canvas Canvas;

			public List<Image> Images = null;

			public List<RadioButton> radioButtons = null;
		}

		/// <summary>
		/// Matchers carry the values that instance-method predicates for FirstOrDefault compare
		/// against. MatchesAchievement needs level to be set first.
		/// </summary>
		private sealed class AchievementLevelMatcher
		{
			internal bool MatchesLevelIndex(XmlAppAchievementLevel candidate)
			{
				return candidate.Index.Equals(this.levelIndex);
			}

			internal bool MatchesAchievement(AchievementTournamentEntry candidate)
			{
				return candidate.id == this.achievement.id && candidate.WeatherId == this.achievement.WeatherId && candidate.Level == Convert.ToInt32(this.level.Id);
			}

			public int levelIndex;

			public AchievementTournamentEntry achievement;

			public XmlAppAchievementLevel level;
		}

		/// <summary>
		/// Matches a window by level, id and weather. This is the same comparison as
		/// CollectionEntryMatcher, used by ShowCollectionDetail.
		/// </summary>
		private sealed class CollectionMatcher
		{
			internal bool MatchesEntry(WeatherWindow candidate)
			{
				return candidate.Level == this.achievement.Level && candidate.Id == this.achievement.id && candidate.Weather == this.achievement.WeatherId;
			}

			public AchievementTournamentEntry achievement;
		}

		/// <summary>
		/// The entry id is compared as a string against the config's Id text.
		/// </summary>
		private sealed class CollectibleMatcher
		{
			internal bool MatchesIdAndWeather(AchievementTournamentEntry candidate)
			{
				return candidate.id.ToString().Equals(this.idText) && candidate.WeatherId == this.weather;
			}

			internal bool MatchesLevelId(XmlAppAchievementLevel candidate)
			{
				return candidate.Id.Equals(this.achievement.Level.ToString());
			}

			public string idText;

			public int weather;

			public AchievementTournamentEntry achievement;
		}

		/// <summary>
		/// Compares the entry's track as a string against the catalog id.
		/// </summary>
		private sealed class TrackMatcher
		{
			internal bool MatchesTrackId(AchievementTrackEntry candidate)
			{
				return candidate.Track.ToString().Equals(this.trackId);
			}

			public string trackId;
		}

		/// <summary>
		/// Compares a config tournament's Id with the text of an entry's id. It gives the starting
		/// best match in AddTracks.
		/// </summary>
		private sealed class TournamentRankMatcher
		{
			internal bool MatchesRankingId(XmlAppTournamentAchievement candidate)
			{
				return candidate.Id.Equals(this.rankingId.ToString());
			}

			public int rankingId;
		}

		/// <summary>
		/// Compares a config tournament's Id with the text of a candidate entry's id while
		/// AddTracks searches for the best ranking.
		/// </summary>
		private sealed class TournamentIdMatcher
		{
			internal bool MatchesTournamentId(XmlAppTournamentAchievement candidate)
			{
				return candidate.Id.Equals(this.tournamentId);
			}

			public string tournamentId;
		}

		/// <summary>
		/// Matches repository records and config entries against the same trigger id text.
		/// </summary>
		private sealed class TriggeredMatcher
		{
			internal bool MatchesTriggeredRecord(TriggeredAchievementRecord candidate)
			{
				return candidate.id.ToString().Equals(this.triggerId);
			}

			internal bool MatchesTriggerId(XmlAppTriggeredAchievement candidate)
			{
				return candidate.Id.Equals(this.triggerId);
			}

			public string triggerId;
		}

		/// <summary>
		/// Used by ApplyItemImage to find the target window for a tournament entry.
		/// </summary>
		private sealed class CollectionEntryMatcher
		{
			internal bool MatchesLevelEntry(WeatherWindow candidate)
			{
				return candidate.Level == this.achievement.Level && candidate.Id == this.achievement.id && candidate.Weather == this.achievement.WeatherId;
			}

			public AchievementTournamentEntry achievement;
		}
	}
}
