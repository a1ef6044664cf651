/*
 * Runs the ski game's virtual economy: coins, one-time coin rewards keyed by item and level, a
 * distance-based gift meter, a sponsored-ski flag, and a ski health pool that crashes drain and
 * real time refills. Health is split into free and paid consumables in the in-app inventory,
 * cached in mFreeHealth and mPaidHealth, minus a debt kept in the serialized StampedCounts state
 * along with a regeneration timestamp and a tally of regenerated points. OnUpdate drives
 * regeneration through UpdateHealth outside races, and clock rollbacks found there or through
 * SetServerTimeDiff turn the tally into debt. Changes are persisted through Save, which writes
 * state and inventory and queues sync transfers. Health members read the current ski through
 * GetSkiLevel, which fails until UpdateSkiLevel has run after the last enable.
 */
using AmbientAudio;
using App.Commands;
using App.Flow;
using App.Globals;
using AppControl;
using Configuration;
using Geometry;
using LightmapTransfer;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Achievements
{
    /// <summary>
    /// Registered as the "Economy" debug panel in Initialize; OnGUI draws that panel only after
    /// SetDebugVisible(true).
    /// </summary>
    public class SkiEconomy : ProfileServiceBase, IDebugPanel
    {
        /// <summary>
        /// Short keys into the consumables store and option storage. Several methods use the same
        /// literals directly instead of these constants, so renaming a key means changing both.
        /// </summary>
        public const string CoinsKey = "c";
        public const string ItemPrefix = "a";
        public const string FreeCoinsKey = "gfc";
        public const string FreePointsKey = "gfp";
        public const string GoKey = "go";
        public const string GiftMeter = "gm";
        public const string FreeHealth = "hf";
        public const string PaidHealth = "hp";
        public const string TuKey = "tu";
        public const string GiftTotal = "tm";
        public const string RepairItemId = "sr";
        public const string SkiUnlock = "mp";
        public const string Ski1Key = "s1";
        public const string Ski2Key = "s2";
        public const string Ski3Key = "s3";
        public const string DefaultKey = "default";
        public const string SponsoredKey = "ss";
        public const string BcrSgKey = "Bcr_sg";
        public const string SchlKey = "Schl";
        public const string VdiKey = "Vdi";
        private const string RepairedNotificationId = "repaired";
        public const string MegaPackKey = "megapack";
        public const string EconomyStateKey = "e";
        /// <summary>
        /// Equals the 1800-second literal that ScheduleRepairNotification compares against; repair
        /// times at or below it schedule no reminder.
        /// </summary>
        private const float FullRepairNotificationThreshold = 1800f;
        private string mGroupSeparator;
        /// <summary>
        /// Persisted under option "e". FirstValue is a health debt subtracted from free plus paid
        /// health. SecondValue counts points granted by regeneration until HandleNegativeTime or
        /// SetServerTimeDiff clears it. Timestamp is the point from which regeneration is next
        /// measured.
        /// </summary>
        private StampedCounts mEconomyState;
        private DisqualifiedScreen mDisqualifiedScreen;
        private RaceFinishedScreen mRaceFinishedScreen;
        private RaceStartMenuState mRaceStartMenu;
        /// <summary>
        /// ApplyDamage sets these from free plus paid health without the debt, and GetHealthValues
        /// reads them back. With unlocked skis, only the before value is updated.
        /// </summary>
        private int mHealthAfterCrash;
        private int mHealthBeforeCrash;
        /// <summary>
        /// Caches of the "hf" and "hp" consumables. OnUpdate clamps them so paid health stays at
        /// most the ski maximum and their sum does too.
        /// </summary>
        private int mFreeHealth;
        private int mPaidHealth;
        private InAppManager mInAppManager;
        private bool mEnabled;
        /// <summary>
        /// Game time of the last UpdateHealth. OnUpdate works only after more than one
        /// PrimaryMetric unit has passed since then, and test-mode time scaling measures elapsed
        /// time from it.
        /// </summary>
        private float mLastUpdateTime;
        /// <summary>
        /// Game time of the last unthrottled write; throttled saves within 30 units of it only mark
        /// the inventory dirty.
        /// </summary>
        private float mLastSaveTime;
        private RaceTrackController mRaceTrack;
        /// <summary>
        /// Keeps ScheduleRepairNotification from scheduling again until ResetRepairNotification
        /// cancels the pending pushes.
        /// </summary>
        private bool mRepairNotificationScheduled;
        private bool mDebugVisible;
        /// <summary>
        /// Seconds that GetNow adds to the clock in test mode. UpdateHealth grows it by elapsed
        /// time times (mTimeScale - 1), so at scale 3, ten elapsed seconds add twenty.
        /// </summary>
        private float mTimeOffset;
        private XmlEconomy mEconomy;
        /// <summary>
        /// A value of -1 means the level has not been computed since construction or the last
        /// enable. GetSkiLevel fails on it, and UpdateSkiLevel skips the health refill when leaving
        /// it unless forced.
        /// </summary>
        private int mSkiLevel = -1;
        /// <summary>
        /// Debug slider position in [-1, 1]; GetTimeScale maps 0.5 to real time.
        /// </summary>
        private float mTimeSlider = 0.5f;
        private float mTimeScale = 1f;
        /// <summary>
        /// Consumable in-app item descriptor whose Id matches RepairItemId.
        /// </summary>
        public static XmlInAppItem RepairItem = new XmlInAppItem
        {
            Id = "sr",
            Image = string.Empty,
            Type = XmlInAppProduct.InAppType.CONSUMABLE
        };

        /// <summary>
        /// True when the inventory holds the "mp" unlock or the megapack purchase; a null inventory
        /// gives false. ApplyDamage deals no damage while this holds.
        /// </summary>
        public bool HasUnlockedSkis()
        {
            Inventory inventory;
            return (inventory = this.GetInAppManager().GetInventory()) != null && (inventory.GetConsumables().GetAmount("mp") > 0 || inventory.HasPurchase("megapack"));
        }

        /// <summary>
        /// Currency group separator for the edition culture and user language. It is computed on
        /// first use and cached for the life of this instance, so later language changes don't
        /// reach it.
        /// </summary>
        private string GetGroupSeparator()
        {
            if (this.mGroupSeparator == null)
            {
                string language = ServiceLocator.Get<UserConfigSection>().GetConfig().Language;
                string culture = ServiceLocator.Get<TrackCatalog>().Edition.Culture;
                this.mGroupSeparator = CultureMap.GetCulture(culture, language).NumberFormat.CurrencyGroupSeparator;
            }
            return this.mGroupSeparator;
        }

        private InAppManager GetInAppManager()
        {
            return this.mInAppManager ?? (this.mInAppManager = ServiceLocator.Get<InAppManager>());
        }

        public void SetDebugVisible(bool visible)
        {
            this.mDebugVisible = visible;
        }

        /// <summary>
        /// Enabling resets the ski level to unknown, registers RegisterTransfers as an archive sync
        /// handler and synchronizes at once; disabling only unregisters. Repeating the current
        /// state does nothing, so this method never adds the handler twice.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            if (enabled != this.mEnabled)
            {
                ArchiveMessage archive = ServiceLocator.Get<ArchiveMessage>();
                this.mEnabled = enabled;
                if (this.mEnabled)
                {
                    this.mSkiLevel = -1;
                    archive.AddSyncHandler(this.RegisterTransfers);
                    archive.Synchronize();
                    return;
                }
                archive.RemoveSyncHandler(this.RegisterTransfers);
            }
        }

        public override bool IsEnabled()
        {
            return this.mEnabled;
        }

        /// <summary>
        /// Replaces the economy state with the deserialized one; a null result leaves the current
        /// state in place.
        /// </summary>
        public override void Initialize(string state)
        {
            StampedCounts economyState = ProtobufSerializer.Deserialize<StampedCounts>(state);
            if (economyState != null)
            {
                this.mEconomyState = economyState;
                Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "new economy state", null);
            }
        }

        /// <summary>
        /// Asks, without granting, how many coins reward "a"+index pays at the given level; a
        /// non-negative suffix is appended as "-suffix". For index 3, suffix 2 and level 1 the key
        /// is "a3-2", and the result is 0 once that key's count exceeds 1.
        /// </summary>
        public override int QueryIndex(int index, int level = 0, int suffix = -1)
        {
            return this.ConsumeItem("a" + index, (suffix >= 0) ? ("-" + suffix) : string.Empty, level);
        }

        /// <summary>
        /// Formats with the cached group separator. The signed option prefixes "+ " whatever the
        /// sign, so -5 gives "+ -5".
        /// </summary>
        public override string QueryName(int value, bool signed = false)
        {
            string text = this.FormatThousands((double)value, this.GetGroupSeparator());
            if (signed)
            {
                return "+ " + text;
            }
            return text;
        }

        public override InventoryCounts GetScene()
        {
            return this.mEconomy.InitialInventory;
        }

        /// <summary>
        /// Loads the economy config, looks up the race screens that OnUpdate checks, restores state
        /// from option "e" or starts empty, and registers the debug panel. The
        /// ResetRepairNotification call cancels every pending push message at startup.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            this.mEconomy = AppConfig.GetSection<XmlEconomy>();
            this.mRaceStartMenu = ServiceLocator.Get<RaceStartMenuState>();
            this.mRaceTrack = ServiceLocator.Get<RaceTrackController>();
            this.mRaceFinishedScreen = ServiceLocator.Get<RaceFinishedScreen>();
            this.mDisqualifiedScreen = ServiceLocator.Get<DisqualifiedScreen>();
            this.mEconomyState = (this.GetInAppManager().Options.ReadObject<StampedCounts>("e") ?? new StampedCounts());
            ServiceLocator.Get<DebugPanelRegistry>().Register("Economy", this);
            this.ResetRepairNotification();
        }

        /// <summary>
        /// Reloads the economy config when live assets change, so item, ski and gift values follow
        /// the new data.
        /// </summary>
        public override void HandleEvent(object message, ref bool handled)
        {
            base.HandleEvent(message, ref handled);
            if (message is LiveAssetLoader.LiveAssetsUpdatedMessage)
            {
                this.mEconomy = AppConfig.GetSection<XmlEconomy>();
            }
        }

        /// <summary>
        /// Uses the same key scheme as QueryIndex but goes through GrantGift, which pays the coins
        /// and marks the level consumed, so a second call returns 0.
        /// </summary>
        public override int Resolve(int index, int level, int suffix)
        {
            return this.GrantGift("a" + index, (suffix >= 0) ? ("-" + suffix) : string.Empty, level);
        }

        /// <summary>
        /// Base64 text of the protobuf-serialized economy state.
        /// </summary>
        public override string GetLabel()
        {
            return Convert.ToBase64String(ProtobufSerializer.Serialize(this.mEconomyState));
        }

        /// <summary>
        /// Runs only while enabled, and only outside an active race: when the start menu, finish
        /// screen or disqualified screen is shown, or the track is inactive. It rereads health,
        /// refreshes the ski level, clamps the cached values, then regenerates health and schedules
        /// the repair reminder.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!this.IsEnabled())
            {
                return;
            }
            // mLastUpdateTime advances only in UpdateHealth, which runs in the block below; during
            // a race this gate passes on every call, but the block is skipped.
            if (Global.PrimaryMetric - this.mLastUpdateTime <= 1f)
            {
                return;
            }
            if (this.mRaceStartMenu.IsActive() || this.mRaceFinishedScreen.IsActive() || this.mDisqualifiedScreen.IsActive() || !this.mRaceTrack.IsActive())
            {
                this.CheckMegaPack();
                this.mFreeHealth = this.GetInAppManager().GetInventory().GetConsumables().GetAmount(FreeHealth);
                this.mPaidHealth = this.GetInAppManager().GetInventory().GetConsumables().GetAmount(PaidHealth);
                this.UpdateSkiLevel(false);
                int maxHealth = this.GetMaxHealth();
                bool changed = false;
                // Paid health above the ski maximum first pays off debt. With max 100, paid 120
                // and debt 30, debt becomes 10 and paid becomes 100; the free clamp below then
                // drops free health to 0.
                if (this.mPaidHealth > maxHealth)
                {
                    this.mEconomyState.FirstValue -= this.mPaidHealth - maxHealth;
                    if (this.mEconomyState.FirstValue < 0)
                    {
                        this.mEconomyState.FirstValue = 0;
                    }
                    this.mPaidHealth = maxHealth;
                    changed = true;
                }
                if (this.mPaidHealth + this.mFreeHealth > maxHealth)
                {
                    this.mFreeHealth = maxHealth - this.mPaidHealth;
                    changed = true;
                }
                if (changed)
                {
                    this.Save(false);
                }
                // UpdateHealth runs after the clamps so regeneration fills toward the ski maximum
                // from consistent values.
                this.UpdateHealth();
                this.ScheduleRepairNotification();
            }
        }

        /// <summary>
        /// Adds whole thousands of meters only: 2500 adds 2, and anything under 1000 in a single
        /// call adds nothing because the remainder is dropped.
        /// </summary>
        public void AddGiftProgress(int meters)
        {
            int amount = this.GetInAppManager().GetInventory().GetConsumables().GetAmount(GiftMeter);
            this.GetInAppManager().GetInventory().GetConsumables().SetAmount(GiftMeter, amount + meters / 1000);
        }

        /// <summary>
        /// Charges the item's level-0 credits from coins. On success it tracks the purchase and
        /// refreshes the ski level, so a newly owned higher ski triggers UpdateSkiLevel's refill.
        /// It then broadcasts the item id as a product label and returns the grant result.
        /// </summary>
        public bool PurchaseItem(XmlInAppItem item, int amount, string parent)
        {
            int credits = this.GetItemCredits(item.Id, string.Empty, 0, true);
            bool flag = this.mInAppManager.GetInventory().GrantConsumable("c", credits, item.Id, amount, true);
            if (flag)
            {
                Dictionary<string, string> dictionary = this.GetTrackingParameters();
                dictionary.Add("item", item.Id);
                dictionary.Add("coins", string.Empty + credits);
                dictionary.Add("parent", parent);
                ServiceLocator.TrackEvent("vpurchase", dictionary);
                this.UpdateSkiLevel(false);
                InAppManager.ProductLabelHolder holder = new InAppManager.ProductLabelHolder();
                holder.Label = item.Id;
                GameMessage.Broadcast(holder, true);
            }
            return flag;
        }

        /// <summary>
        /// Compares the cost of reaching full health, debt included, with the coin balance.
        /// </summary>
        public bool CanRepairFully()
        {
            return this.GetRepairCost() <= this.GetInAppManager().GetInventory().GetConsumables().GetAmount(CoinsKey);
        }

        /// <summary>
        /// Uses debt-adjusted health, so a crash is affordable only with at least one crash's worth
        /// of health left.
        /// </summary>
        public bool CanAffordCrash()
        {
            return this.GetCurrentHealth() >= this.GetCurrentSki().HealthPointsPerCrash;
        }

        /// <summary>
        /// Clears the stored and in-memory state; cached free and paid health are left as they are.
        /// </summary>
        public void ResetEconomyState()
        {
            this.GetInAppManager().Options.Delete("e");
            this.mEconomyState = new StampedCounts();
        }

        public int GetCoins()
        {
            if (!this.IsEnabled())
            {
                return 0;
            }
            return this.mInAppManager.GetInventory().GetConsumables().GetAmount(CoinsKey);
        }

        /// <summary>
        /// Returns 0 while disabled or once key id+suffix counts above level. Otherwise it returns
        /// the configured credits, and a missing config entry gives 0 without logging.
        /// </summary>
        protected int ConsumeItem(string id, string suffix, int level)
        {
            if (!this.IsEnabled())
            {
                return 0;
            }
            if (this.HasReachedLevel(id + suffix, level))
            {
                return 0;
            }
            return this.GetItemCredits(id, suffix, level, false);
        }

        /// <summary>
        /// Free plus paid minus debt, never below 0.
        /// </summary>
        public int GetCurrentHealth()
        {
            int health = this.mFreeHealth + this.mPaidHealth - this.mEconomyState.FirstValue;
            if (health < 0)
            {
                return 0;
            }
            return health;
        }

        public int GetMaxHealth()
        {
            return this.GetCurrentSki().HealthPointsMax;
        }

        public int GetHealthPerCrash()
        {
            return this.GetCurrentSki().HealthPointsPerCrash;
        }

        public int GetHealthThreshold()
        {
            return this.GetCurrentSki().HealthPointsThreshold;
        }

        /// <summary>
        /// Looks for an entry with the full id+suffix at this level, then falls back to the bare id
        /// at the same level. If neither exists, it returns 0 and logs an error when logMissing is
        /// set. Entries for other levels never match.
        /// </summary>
        public int GetItemCredits(string id, string suffix, int level = 0, bool logMissing = true)
        {
            XmlEconomyItem xmlEconomyItem = this.mEconomy.Items.FirstOrDefault((XmlEconomyItem item) => item.Id == id + suffix && item.Level == level) ?? this.mEconomy.Items.FirstOrDefault((XmlEconomyItem item) => item.Id == id && item.Level == level);
            if (xmlEconomyItem == null)
            {
                if (logMissing)
                {
                    Global.LogErrorMessage(string.Format("item '{0}' not found", id + suffix), null);
                }
                return 0;
            }
            return xmlEconomyItem.Credits;
        }

        /// <summary>
        /// Values captured by the last ApplyDamage, both without the debt.
        /// </summary>
        public void GetHealthValues(out int healthBeforeCrash, out int healthAfterCrash)
        {
            healthBeforeCrash = this.mHealthBeforeCrash;
            healthAfterCrash = this.mHealthAfterCrash;
        }

        /// <summary>
        /// Coins needed to bring debt-adjusted health up to the ski maximum.
        /// </summary>
        public int GetRepairCost()
        {
            return this.GetHealthCost(this.GetCurrentSki().HealthPointsMax);
        }

        /// <summary>
        /// Divides the missing points by HealthPointsPerCredit and rounds up: 25 missing at 10 per
        /// credit costs 3. Health already at or above the target costs 0.
        /// </summary>
        public int GetHealthCost(int health)
        {
            XmlEconomySki xmlEconomySki = this.GetCurrentSki();
            return this.CeilToInt((double)this.GetMissingHealth(health) / (double)xmlEconomySki.HealthPointsPerCredit);
        }

        /// <summary>
        /// Time for regeneration to cover the missing points: 30 missing at 10 per hour gives 10800
        /// seconds.
        /// </summary>
        public float GetRepairSeconds(int health)
        {
            XmlEconomySki xmlEconomySki = this.GetCurrentSki();
            float hours = (float)this.GetMissingHealth(health) / (float)xmlEconomySki.HealthPointsPerHour;
            return hours * 3600f;
        }

        public int GetCreditsFor(string key)
        {
            return this.ConsumeItem(key, string.Empty, 0);
        }

        /// <summary>
        /// Below HealthPointsThreshold, blends from StartFriction near the threshold to
        /// StopFriction at zero health, rounded up. With threshold 40, health 10, StartFriction 2
        /// and StopFriction 10, the factor is 0.75 and the result is ceil(7.5 + 0.5) = 8.
        /// </summary>
        public int GetFrictionCost()
        {
            XmlEconomySki xmlEconomySki = this.GetCurrentSki();
            int health = this.GetCurrentHealth();
            if (health >= xmlEconomySki.HealthPointsThreshold)
            {
                return 0;
            }
            float factor = 1f - (float)health / (float)xmlEconomySki.HealthPointsThreshold;
            return this.CeilToInt((double)(this.mEconomy.StopFriction * factor + this.mEconomy.StartFriction * (1f - factor)));
        }

        /// <summary>
        /// Fails and returns 0 until UpdateSkiLevel has set the level after construction or enable.
        /// </summary>
        public int GetSkiLevel()
        {
            if (this.mSkiLevel < 0)
            {
                Global.Fail("ski level yet not updated");
                return 0;
            }
            return this.mSkiLevel;
        }

        /// <summary>
        /// Context attached to analytics events: country, total and session race time, coin balance
        /// and player nickname.
        /// </summary>
        public Dictionary<string, string> GetTrackingParameters()
        {
            XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
            string countryCode = ServiceLocator.Get<CountryCheckState>().CountryCode;
            int coins = this.mInAppManager.GetInventory().GetConsumables().GetAmount(CoinsKey);
            return new Dictionary<string, string>
            {
                {
                    "country",
                    countryCode
                },
                {
                    "racetimetotal",
                    string.Empty + xmlGameUserConfig.TotalRaceTime
                },
                {
                    "racetimesession",
                    string.Empty + ServiceLocator.Get<Game>().SessionRaceTime
                },
                {
                    "coinsremaining",
                    string.Empty + coins
                },
                {
                    "player",
                    ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Nickname
                }
            };
        }

        /// <summary>
        /// A lower best rank is better. At or below SponsoredRankPercentage the sponsored flag is
        /// won; above it the flag is lost. With a limit of 10, rank 8 without the flag sets won,
        /// and rank 15 with it sets lost. Any other case changes nothing and leaves both outputs
        /// false.
        /// </summary>
        public void UpdateSponsorStatus(int bestRank, out bool won, out bool lost)
        {
            lost = false;
            won = false;
            bool sponsored = this.GetInAppManager().GetInventory().GetConsumables().GetAmount("ss") > 0;
            if (sponsored && bestRank > this.mEconomy.SponsoredRankPercentage)
            {
                lost = true;
                this.GetInAppManager().GetInventory().GetConsumables().SetAmount("ss", 0);
                this.Save(false);
                Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, string.Format("lost sponsored ski, best rank {0}%", bestRank), null);
                return;
            }
            if (!sponsored && bestRank <= this.mEconomy.SponsoredRankPercentage)
            {
                won = true;
                this.GetInAppManager().GetInventory().GetConsumables().SetAmount("ss", 1);
                this.Save(false);
                Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, string.Format("won sponsored ski, best rank {0}%", bestRank), null);
                return;
            }
        }

        /// <summary>
        /// Returns early unless IsActive(); with unlocked skis it records only the before value and
        /// deals no damage. Otherwise damage comes out of free health first, then paid health, each
        /// floored at 0: free 10, paid 30 and damage 25 leave free 0 and paid 15.
        /// </summary>
        public void ApplyDamage()
        {
            if (!this.IsActive())
            {
                return;
            }
            this.mHealthBeforeCrash = this.mFreeHealth + this.mPaidHealth;
            int damage = this.GetCurrentSki().HealthPointsPerCrash;
            if (this.HasUnlockedSkis())
            {
                return;
            }
            XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)ServiceLocator.Get<UserConfigSection>().GetConfig();
            Dictionary<string, string> trackingParameters = xmlGameUserConfig.GetTrackingParameters();
            trackingParameters.Add("skilevel", string.Empty + this.mSkiLevel);
            trackingParameters.Add("damage", string.Empty + damage);
            trackingParameters.Add("health", string.Empty + this.GetCurrentHealth());
            ServiceLocator.TrackEvent("damage", trackingParameters);
            if (this.mFreeHealth < damage)
            {
                damage -= this.mFreeHealth;
                this.mFreeHealth = 0;
            }
            else
            {
                this.mFreeHealth -= damage;
                damage = 0;
            }
            this.mPaidHealth -= damage;
            if (this.mPaidHealth < 0)
            {
                this.mPaidHealth = 0;
            }
            this.mHealthAfterCrash = this.mFreeHealth + this.mPaidHealth;
            this.GetInAppManager().GetInventory().GetConsumables().SetAmount(FreeHealth, this.mFreeHealth);
            this.GetInAppManager().GetInventory().GetConsumables().SetAmount(PaidHealth, this.mPaidHealth);
            this.UpdateHealth();
            // The reminder is cancelled before rescheduling so it reflects the new, longer repair
            // time.
            this.ResetRepairNotification();
            this.ScheduleRepairNotification();
            this.Save(false);
        }

        /// <summary>
        /// Debug panel with the clock and time-scale slider, free and paid health sliders, a
        /// sponsored toggle and a reset button. Rows stack downward by one height each because y is
        /// advanced inside every Rect.
        /// </summary>
        public void OnGUI()
        {
            if (!this.mDebugVisible)
            {
                return;
            }
            float x = (float)Screen.width * 0.1f;
            float y = (float)Screen.height * 0.1f;
            float width = (float)Screen.width * 0.8f;
            float height = (float)Screen.height * 0.1f;
            DateTime dateTime = this.GetNow();
            string text = string.Concat(new string[]
            {
                "time ",
                dateTime.ToShortDateString(),
                " ",
                dateTime.ToLongTimeString(),
                " - "
            });
            if (this.mTimeScale < 0f)
            {
                text = text + "running backward " + this.mTimeScale;
            }
            else if (this.mTimeScale < 1f)
            {
                text = text + "slow down " + this.mTimeScale;
            }
            else if (this.mTimeScale == 1f)
            {
                text += "realtime";
            }
            else if (this.mTimeScale > 1f)
            {
                text = text + "fast forward " + this.mTimeScale;
            }
            GUI.depth = 0;
            GUI.contentColor = Color.white;
            GUI.backgroundColor = Color.black;
            GUI.Box(new Rect(x, y += height, width, height), text);
            float previousSlider = this.mTimeSlider;
            // Only a moved slider recomputes the scale, so the scale holds across frames where the
            // slider is untouched.
            this.mTimeSlider = GUI.HorizontalSlider(new Rect(x, y += height, width, height), this.mTimeSlider, -1f, 1f);
            if (previousSlider != this.mTimeSlider)
            {
                this.mTimeScale = this.GetTimeScale();
            }
            int maxHealth = this.GetMaxHealth();
            GUI.Box(new Rect(x, y += height, width, height), string.Format("health free {0}, paid {1}, max {2}\n{3}", new object[]
            {
                this.mFreeHealth,
                this.mPaidHealth,
                maxHealth,
                ServiceLocator.Get<InAppManager>().GetInventory()
            }));
            float previousFree = (float)this.mFreeHealth;
            // Slider values are truncated to int. An edit that would push free plus paid past the
            // ski maximum is clamped to what the other part leaves.
            this.mFreeHealth = (int)GUI.HorizontalSlider(new Rect(x, y += height, width, height), (float)this.mFreeHealth, 0f, (float)maxHealth);
            if (previousFree != (float)this.mFreeHealth)
            {
                if (this.mPaidHealth + this.mFreeHealth > maxHealth)
                {
                    this.mFreeHealth = maxHealth - this.mPaidHealth;
                }
                this.GetInAppManager().GetInventory().GetConsumables().SetAmount(FreeHealth, this.mFreeHealth);
                this.Save(false);
            }
            float previousPaid = (float)this.mPaidHealth;
            this.mPaidHealth = (int)GUI.HorizontalSlider(new Rect(x, y += height, width, height), (float)this.mPaidHealth, 0f, (float)maxHealth);
            if (previousPaid != (float)this.mPaidHealth)
            {
                if (this.mPaidHealth + this.mFreeHealth > maxHealth)
                {
                    this.mPaidHealth = maxHealth - this.mFreeHealth;
                }
                this.GetInAppManager().GetInventory().GetConsumables().SetAmount(PaidHealth, this.mPaidHealth);
                this.Save(false);
            }
            bool sponsored = this.GetInAppManager().GetInventory().GetConsumables().GetAmount("ss") > 0;
            // Flipping the toggle sets the "ss" consumable to 1 or 0, the same flag
            // UpdateSponsorStatus manages.
            if (GUI.Toggle(new Rect(x, y += height, width, height), sponsored, "Sponsored Ski") != sponsored)
            {
                sponsored = !sponsored;
                this.GetInAppManager().GetInventory().GetConsumables().SetAmount("ss", (!sponsored) ? 0 : 1);
            }
            // Reset is refused while the app session is active. Otherwise it disables the economy,
            // clears the inventory and state, marks the shop server unregistered, and adds the
            // session to the Game.
            if (!GUI.Button(new Rect(x, y += height, width, height), "Reset"))
            {
                return;
            }
            AppSession session = ServiceLocator.Get<AppSession>();
            if (session.IsActive())
            {
                Global.LogWarning("3", null);
                return;
            }
            this.SetEnabled(false);
            this.GetInAppManager().GetInventory().Clear2();
            this.mEconomyState = new StampedCounts();
            this.Save(false);
            Magic.Game.Common.User.XmlUserConfig xmlUserConfig = ServiceLocator.Get<UserConfigSection>().GetConfig();
            xmlUserConfig.ShopServerRegistered = false;
            ServiceLocator.Get<UserConfigSection>().Save();
            session.aHL = true;
            ((GameMessage)ServiceLocator.Get<Game>()).AddChild(session);
        }

        /// <summary>
        /// Pays coins for the gift meter: the payout is the gift integral from the claimed total to
        /// total plus meter, truncated. Under 5 coins nothing changes and 0 is returned, so the
        /// meter keeps accumulating. Otherwise the meter moves into the "tm" total, coins are
        /// granted, and the claim is tracked and saved.
        /// </summary>
        public int ClaimGift()
        {
            if (!this.IsEnabled())
            {
                return 0;
            }
            int meter = this.GetInAppManager().GetInventory().GetConsumables().GetAmount(GiftMeter);
            int total = this.GetInAppManager().GetInventory().GetConsumables().GetAmount("tm");
            int coins = (int)this.GetGiftCoins(total, total + meter);
            // The check uses the truncated payout, so a meter worth 4.9 coins stays unclaimed.
            if (coins < 5)
            {
                return 0;
            }
            // The meter joins the total only after the check, so the next claim integrates from
            // the new total onward.
            total += meter;
            this.GetInAppManager().GetInventory().GetConsumables().SetAmount(GiftMeter, 0);
            this.GetInAppManager().GetInventory().GetConsumables().SetAmount("tm", total);
            this.GetInAppManager().GetInventory().GrantConsumable(GiftMeter, 0, CoinsKey, coins, true);
            string eventName = "gift";
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("item", GiftMeter);
            dictionary.Add("suffix", string.Empty);
            dictionary.Add("level", string.Empty + total);
            dictionary.Add("coins", string.Empty + coins);
            ServiceLocator.TrackEvent(eventName, dictionary);
            this.Save(false);
            return coins;
        }

        /// <summary>
        /// Grants the level-0 coin reward for key with no suffix through GrantGift; no coins are
        /// spent.
        /// </summary>
        public int PurchaseByKey(string key)
        {
            return this.GrantGift(key, string.Empty, 0);
        }

        /// <summary>
        /// Buys missing health, debt included, as paid health. If coins fall short, health and cost
        /// scale by coins over cost: with cost 20, 5 coins and 80 missing, 20 points are bought for
        /// 5 coins. Paid health is reread after the grant, then health and state are saved and the
        /// reminder cancelled.
        /// </summary>
        public void Repair()
        {
            int cost = this.GetRepairCost();
            // Equals GetMissingHealth(max) whenever health is below the maximum.
            int health = this.GetMaxHealth() - this.mFreeHealth - this.mPaidHealth + this.mEconomyState.FirstValue;
            if (!this.CanRepairFully())
            {
                int coins = this.GetInAppManager().GetInventory().GetConsumables().GetAmount(CoinsKey);
                float ratio = (float)coins / (float)cost;
                health = (int)((float)health * ratio);
                cost = coins;
            }
            this.GetInAppManager().GetInventory().GrantConsumable(CoinsKey, cost, PaidHealth, health, true);
            Dictionary<string, string> dictionary = this.GetTrackingParameters();
            dictionary.Add("skilevel", string.Empty + this.mSkiLevel);
            dictionary.Add("health", string.Empty + this.GetCurrentHealth());
            dictionary.Add("coins", string.Empty + cost);
            ServiceLocator.TrackEvent("repair", dictionary);
            this.mPaidHealth = this.GetInAppManager().GetInventory().GetConsumables().GetAmount(PaidHealth);
            this.UpdateHealth();
            this.Save(false);
            this.ResetRepairNotification();
        }

        /// <summary>
        /// Clears the debt and tops free health up to the room left by paid health. The consumable
        /// is written here, but persisting is left to a later Save.
        /// </summary>
        public void ResetHealth()
        {
            int maxHealth = this.GetMaxHealth();
            this.mEconomyState.FirstValue = 0;
            this.mFreeHealth = maxHealth - this.mPaidHealth;
            this.GetInAppManager().GetInventory().GetConsumables().SetAmount(FreeHealth, this.mFreeHealth);
        }

        /// <summary>
        /// Grants the "mp" unlock from coins at no cost if absent, then each of the six ski ids
        /// from "mp" at no cost if absent. It then forces a ski level update, which refills health
        /// for the top ski.
        /// </summary>
        public void InitializeSkis()
        {
            Inventory inventory = this.mInAppManager.GetInventory();
            if (inventory.GetConsumables().GetAmount("mp") == 0)
            {
                inventory.GrantConsumable("c", 0, "mp", 1, false);
            }
            string[] array = new string[]
            {
                "s1",
                "s2",
                "s3",
                "Bcr_sg",
                "Schl",
                "Vdi"
            };
            string[] skis = array;
            for (int i = 0; i < skis.Length; i++)
            {
                string text = skis[i];
                if (inventory.GetConsumables().GetAmount(text) == 0)
                {
                    this.mInAppManager.GetInventory().GrantConsumable("mp", 0, text, 1, false);
                }
            }
            this.UpdateSkiLevel(true);
        }

        /// <summary>
        /// Ignored while disabled. A positive diff is divided by 1000 and treated as seconds of
        /// rollback, so 600000 or more turns the regenerated tally into debt. Zero or a negative
        /// diff only clears the tally. State is saved either way.
        /// </summary>
        public void SetServerTimeDiff(long diff)
        {
            if (!this.IsEnabled())
            {
                return;
            }
            Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "server time diff set " + diff, null);
            if (diff > 0L)
            {
                this.HandleNegativeTime((double)diff / 1000.0);
            }
            else
            {
                this.mEconomyState.SecondValue = 0;
            }
            this.Save(false);
        }

        /// <summary>
        /// Integral of FinishGiftKm0 · x^(-log10 FinishGiftDecay) from 1 + from/1000 to 1 +
        /// to/1000. It is written as GiftIntegral(start) - GiftIntegral(end) because GiftIntegral
        /// is the negated antiderivative. With decay 1 the rate is flat: Km0 5, from 0 and to 2000
        /// give 10. A decay above 1 makes the rate fall as the total grows.
        /// </summary>
        private double GetGiftCoins(int from, int to)
        {
            double start = 1.0 + (double)from / 1000.0;
            double end = 1.0 + (double)to / 1000.0;
            return this.GiftIntegral(start) - this.GiftIntegral(end);
        }

        /// <summary>
        /// Cancels every pending push message, not only the repair reminder, and allows the next
        /// schedule.
        /// </summary>
        private void ResetRepairNotification()
        {
            ServiceLocator.Get<PushMessageBase>().CancelAll();
            this.mRepairNotificationScheduled = false;
        }

        /// <summary>
        /// Rounds up by truncating toward zero and adding 1 when the result is below the value: 3.2
        /// gives 4, 3.0 stays 3, and -2.5 gives -2.
        /// </summary>
        private int CeilToInt(double value)
        {
            int result = (int)value;
            if ((double)result < value)
            {
                result++;
            }
            return result;
        }

        /// <summary>
        /// Returns -Km0·x^(1 - log10 d)/(1 - log10 d) for decay d, written with natural logs.
        /// exp(-ln d·ln x/ln 10) is x^(-log10 d), and the ln 10 factors cancel to that form.
        /// </summary>
        private double GiftIntegral(double x)
        {
            double ln10 = Math.Log(10.0);
            double lnX = Math.Log(x);
            double lnDecay = Math.Log((double)this.mEconomy.FinishGiftDecay);
            return -(double)this.mEconomy.FinishGiftKm0 * ln10 * x * Math.Exp(-lnDecay * lnX / ln10) / (ln10 - lnDecay);
        }

        /// <summary>
        /// Recursively splits off the lowest three digits and zero-pads them: 1005 gives "1" +
        /// separator + "005", and 1234567 with a comma gives "1,234,567". Values under 1000,
        /// negatives included, print whole without separators, and fractions are truncated.
        /// </summary>
        private string FormatThousands(double value, string separator)
        {
            if (value < 1000.0)
            {
                return string.Empty + (int)value;
            }
            double thousands = Math.Floor(value / 1000.0);
            string text = string.Empty + (int)(value - thousands * 1000.0);
            while (text.Length < 3)
            {
                text = "0" + text;
            }
            return string.Empty + this.FormatThousands(thousands, separator) + separator + text;
        }

        /// <summary>
        /// Points needed for debt-adjusted health to reach health, or 0 when already above.
        /// </summary>
        private int GetMissingHealth(int health)
        {
            int current = this.mFreeHealth + this.mPaidHealth - this.mEconomyState.FirstValue;
            if (current > health)
            {
                return 0;
            }
            return health - current;
        }

        /// <summary>
        /// Indexes the configured skis by GetSkiLevel, so it fails the same way before the level is
        /// known.
        /// </summary>
        private XmlEconomySki GetCurrentSki()
        {
            return this.mEconomy.Skis[this.GetSkiLevel()];
        }

        /// <summary>
        /// Maps the slider to a clock speed. Within 0.05 of 0.5 it is exactly 1. From 0 to 0.5 it
        /// is 2^(2s) - 1, running from 0 to near 1 (0.25 gives about 0.41). Above 0.5 it is
        /// 1001^(2(s - 0.5)) - 1, reaching 1000 at 1. Below 0 it is -(1001^(-s) - 1), down to -1000
        /// at -1, which runs the test clock backward.
        /// </summary>
        private float GetTimeScale()
        {
            if (Math.Abs((double)this.mTimeSlider - 0.5) < 0.05000000074505806)
            {
                return 1f;
            }
            float maxScale = 1000f;
            double lnMax = Math.Log((double)(maxScale + 1f));
            if (this.mTimeSlider < 0f)
            {
                return (float)(-(Math.Exp((double)(-this.mTimeSlider) * lnMax) - 1.0));
            }
            if (this.mTimeSlider < 0.5f)
            {
                return (float)Math.Exp((double)(this.mTimeSlider * 2f) * Math.Log(2.0)) - 1f;
            }
            return (float)Math.Exp((double)((this.mTimeSlider - 0.5f) * 2f) * lnMax) - 1f;
        }

        /// <summary>
        /// A key's count above level means that level has been consumed; MarkConsumed writes level
        /// + 1.
        /// </summary>
        private bool HasReachedLevel(string key, int level)
        {
            return this.GetInAppManager().GetInventory().GetConsumables().GetAmount(key) > level;
        }

        /// <summary>
        /// Outside test mode this is the device clock; in test mode it is shifted by mTimeOffset.
        /// </summary>
        private DateTime GetNow()
        {
            if (!Global.IsRuntimeFlagEnabled(AdConfig.TestMode))
            {
                return DateTime.Now;
            }
            return DateTime.Now.AddSeconds((double)this.mTimeOffset);
        }

        /// <summary>
        /// Rollbacks under 600 seconds are ignored. Larger ones move the regenerated tally into
        /// debt: tally 40 and debt 5 become debt 45, undoing the regeneration counted since the
        /// tally was last cleared. State is then saved and pending pushes cancelled.
        /// </summary>
        private void HandleNegativeTime(double seconds)
        {
            if (seconds < 600.0)
            {
                return;
            }
            this.mEconomyState.FirstValue += this.mEconomyState.SecondValue;
            this.mEconomyState.SecondValue = 0;
            Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "negative time detected " + seconds + ", " + this.mEconomyState.FirstValue, null);
            this.Save(false);
            this.ResetRepairNotification();
        }

        /// <summary>
        /// Pays a coin reward once per level. A zero reward returns 0 with nothing tracked or
        /// marked; otherwise it tracks, marks id+suffix consumed, grants the coins at zero price
        /// and saves.
        /// </summary>
        private int GrantGift(string id, string suffix, int level)
        {
            int coins = this.ConsumeItem(id, suffix, level);
            if (coins == 0)
            {
                return 0;
            }
            string eventName = "gift";
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("item", id);
            dictionary.Add("suffix", suffix);
            dictionary.Add("level", string.Empty + level);
            dictionary.Add("coins", string.Empty + coins);
            ServiceLocator.TrackEvent(eventName, dictionary);
            this.MarkConsumed(id, suffix, level);
            this.GetInAppManager().GetInventory().GrantConsumable(id, 0, CoinsKey, coins, true);
            this.Save(false);
            return coins;
        }

        /// <summary>
        /// Always marks the inventory dirty; a throttled call within 30 PrimaryMetric units of the
        /// last write stops there. Otherwise it writes the state to option "e", saves the
        /// inventory, and queues transfers at once while the profile service is active.
        /// </summary>
        private void Save(bool throttled = false)
        {
            this.GetInAppManager().GetInventory().IsDirty = true;
            if (throttled && (double)(this.mLastSaveTime + 30f) > (double)Global.PrimaryMetric)
            {
                return;
            }
            this.GetInAppManager().Options.WriteObject<StampedCounts>("e", this.mEconomyState);
            this.GetInAppManager().GetInventory().Save();
            this.mLastSaveTime = Global.PrimaryMetric;
            if (ServiceLocator.Get<ProfileServiceBase>().IsActive)
            {
                this.RegisterTransfers(ServiceLocator.Get<ArchiveMessage>());
            }
        }

        /// <summary>
        /// Sets the key's count to level + 1, so HasReachedLevel treats this level and every lower
        /// one as consumed.
        /// </summary>
        private void MarkConsumed(string id, string suffix, int level)
        {
            this.GetInAppManager().GetInventory().GetConsumables().SetAmount(id + suffix, level + 1);
        }

        /// <summary>
        /// Queues the network, purchase and inventory transfers in that order; each helper decides
        /// whether its transfer is needed.
        /// </summary>
        private void RegisterTransfers(ArchiveMessage archive)
        {
            this.AddNetworkTransfer(archive);
            this.AddPurchaseTransfer(archive);
            this.AddInventoryTransfer(archive);
        }

        /// <summary>
        /// Queued only while the profile service is inactive, so calls from Save, which require it
        /// active, never add it.
        /// </summary>
        private void AddNetworkTransfer(ArchiveMessage archive)
        {
            if (!ServiceLocator.Get<ProfileServiceBase>().IsActive)
            {
                archive.EnqueueTransfer((ServiceLocator)ServiceLocator.Get<NetworkTransferState>());
            }
        }

        /// <summary>
        /// Skipped when there is no inventory or no recorded transactions.
        /// </summary>
        private void AddPurchaseTransfer(ArchiveMessage archive)
        {
            InAppManager inAppManager = ServiceLocator.Get<InAppManager>();
            if (inAppManager.GetInventory() == null || inAppManager.GetInventory().GetTransactions().Count == 0)
            {
                return;
            }
            VirtualPurchaseTransfer transfer = ServiceLocator.Get<VirtualPurchaseTransfer>();
            archive.EnqueueTransfer((ServiceLocator)transfer);
        }

        /// <summary>
        /// Without a manager or inventory it only calls Global.Touch. Otherwise the inventory
        /// transfer is queued when Save has marked the inventory dirty.
        /// </summary>
        private void AddInventoryTransfer(ArchiveMessage archive)
        {
            if (this.GetInAppManager() == null || this.GetInAppManager().GetInventory() == null)
            {
                Global.Touch();
                return;
            }
            if (this.GetInAppManager().GetInventory().IsDirty)
            {
                archive.EnqueueTransfer((ServiceLocator)ServiceLocator.Get<InventoryTransfer>());
            }
        }

        /// <summary>
        /// A megapack purchase without the "mp" unlock triggers InitializeSkis, which grants the
        /// unlock and the skis.
        /// </summary>
        private void CheckMegaPack()
        {
            Inventory inventory = this.GetInAppManager().GetInventory();
            if (inventory.HasPurchase("megapack") && inventory.GetConsumables().GetAmount("mp") == 0)
            {
                this.InitializeSkis();
            }
        }

        /// <summary>
        /// Advances regeneration from Timestamp to now. Only whole points are granted, and
        /// Timestamp moves forward by exactly their time, so fractions carry over: at 60 per hour,
        /// 90 seconds give 1 point and advance 60 seconds. Points pay off debt first, then fill
        /// free health up to the room left by paid health, and all used points join the tally.
        /// </summary>
        private void UpdateHealth()
        {
            if (Global.IsRuntimeFlagEnabled(AdConfig.TestMode))
            {
                float elapsed = Global.PrimaryMetric - this.mLastUpdateTime;
                this.mTimeOffset += elapsed * (this.mTimeScale - 1f);
            }
            this.mLastUpdateTime = Global.PrimaryMetric;
            DateTime dateTime = this.GetNow();
            if (this.mEconomyState.Timestamp == DateTime.MinValue)
            {
                this.mEconomyState.Timestamp = dateTime;
            }
            double totalSeconds = dateTime.Subtract(this.mEconomyState.Timestamp).TotalSeconds;
            DateTime previousTimestamp = this.mEconomyState.Timestamp;
            this.mEconomyState.Timestamp = dateTime;
            int healthPointsMax = this.GetCurrentSki().HealthPointsMax;
            // A clock earlier than Timestamp counts as a rollback. Timestamp has already been set
            // to now, so regeneration restarts from the new time.
            if (totalSeconds < 0.0)
            {
                this.HandleNegativeTime(-totalSeconds);
                return;
            }
            // At full health Timestamp stays at now, so time spent full never banks regeneration.
            if (this.mFreeHealth + this.mPaidHealth - this.mEconomyState.FirstValue >= healthPointsMax)
            {
                return;
            }
            int regenerated = (int)(this.GetCurrentSki().HealthPointsPerHour / 3600.0 * totalSeconds);
            this.mEconomyState.Timestamp = (regenerated > 0) ? previousTimestamp.AddSeconds(regenerated * 3600.0 / this.GetCurrentSki().HealthPointsPerHour) : previousTimestamp;
            int remaining = regenerated;
            if (this.mEconomyState.FirstValue > 0)
            {
                if (remaining > this.mEconomyState.FirstValue)
                {
                    remaining -= this.mEconomyState.FirstValue;
                    this.mEconomyState.FirstValue = 0;
                }
                else
                {
                    this.mEconomyState.FirstValue -= remaining;
                    remaining = 0;
                }
            }
            // With 10 per hour, debt 3, free 50, paid 0 and max 100, one hour gives 10 points: 3
            // clear the debt, 7 raise free health to 57, and the tally grows by 10.
            int missing = healthPointsMax - this.mFreeHealth - this.mPaidHealth;
            if (remaining > missing)
            {
                remaining -= missing;
                this.mFreeHealth = healthPointsMax - this.mPaidHealth;
            }
            else
            {
                this.mFreeHealth += remaining;
                remaining = 0;
            }
            // Counts points spent on debt or free health; overflow beyond full health is
            // discarded.
            int used = regenerated - remaining;
            if (used > 0)
            {
                this.mEconomyState.SecondValue += used;
            }
            // A throttled save, so regeneration is written at most every 30 units unless another
            // save forces it.
            this.GetInAppManager().GetInventory().GetConsumables().SetAmount(FreeHealth, this.mFreeHealth);
            this.Save(true);
        }

        /// <summary>
        /// Schedules one reminder for the full repair time, rounded up to whole seconds, only when
        /// that time exceeds 1800 seconds and no reminder is scheduled.
        /// </summary>
        private void ScheduleRepairNotification()
        {
            float seconds = this.GetRepairSeconds(this.GetMaxHealth());
            if (!this.mRepairNotificationScheduled && seconds > 1800f)
            {
                string ticker = Localization.Get("LocalPushNotification.FullRepair.Ticker");
                string title = Localization.Get("LocalPushNotification.FullRepair.Title");
                string message = Localization.Get("LocalPushNotification.FullRepair.Message");
                ServiceLocator.Get<PushMessageBase>().Schedule(RepairedNotificationId, ticker, title, message, Mathf.CeilToInt(seconds));
                this.mRepairNotificationScheduled = true;
            }
        }

        /// <summary>
        /// The level is the highest configured index above 0 whose ski id is owned, with index 0 as
        /// the fallback. When the level changes from a known value, or when forced, free health is
        /// zeroed and paid health is granted up to the new ski's maximum. The debt is then cleared,
        /// the caches are reread, and regeneration, the reminder and a save follow.
        /// </summary>
        private void UpdateSkiLevel(bool force = false)
        {
            int previousLevel = this.mSkiLevel;
            this.mSkiLevel = 0;
            string id = this.mEconomy.Skis[0].Id;
            for (int i = 1; i < this.mEconomy.Skis.Count; i++)
            {
                int amount = this.GetInAppManager().GetInventory().GetConsumables().GetAmount(this.mEconomy.Skis[i].Id);
                if (amount > 0)
                {
                    id = this.mEconomy.Skis[i].Id;
                    this.mSkiLevel = i;
                }
            }
            if ((previousLevel >= 0 && this.mSkiLevel != previousLevel) || force)
            {
                Global.LogCategory(LogCat.IN_APP_PURCHASE, "ski level changed");
                // Computed after mSkiLevel is updated, so it uses the new ski's maximum.
                int val = this.GetMaxHealth() - this.mPaidHealth;
                this.GetInAppManager().GetInventory().GetConsumables().SetAmount(FreeHealth, 0);
                this.GetInAppManager().GetInventory().GrantConsumable(id, 0, PaidHealth, val, true);
                this.mEconomyState.FirstValue = 0;
                this.mPaidHealth = this.GetInAppManager().GetInventory().GetConsumables().GetAmount(PaidHealth);
                this.mFreeHealth = this.GetInAppManager().GetInventory().GetConsumables().GetAmount(FreeHealth);
                this.UpdateHealth();
                this.ResetRepairNotification();
                this.Save(false);
            }
        }
    }
}
