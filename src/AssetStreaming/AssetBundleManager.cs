using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using App.Globals;
using AppControl;
using Json;
using LightmapTransfer;

namespace AssetStreaming
{
    /// <summary>
    /// This class holds reference to all downloaded asset bundles. It keeps track of whether a bundle version is
    /// already cached. It also takes care of scheduling bundle loading, hooking up actions to download completion
    /// and triggering level loading after completion.
    /// </summary>
    public class AssetBundleManager : ServiceLocator
    {
        private const int MAX_LOADING_THREADS = 1;
        private const int MAX_UNLOADINGS_PER_CYCLE = 1;

        /// <summary>Suffix of scene names which are precached inside the application</summary>
        public const string PrecachedSuffix = "__PRECACHED__";
        /// <summary>Prefix of asset names inside asset bundles</summary>
        public const string BundledAssetPrefix = "__BUNDLED_ASSET__";
        public const string PrecachedBundlesFolder = "Assets/Resources/__PRECACHED_BUNDLES__";
        public const string PrecachedBundlesFile = PrecachedBundlesFolder + ".xml";
        #region variables
        /// <summary>Number of scene loading operations which we are still allowed to start</summary>
        private int m_iAllowedStartsTotal;
        /// <summary>count of scene bundles which were unloaded after all their requests were done</summary>
        private int m_iUnloadCount;
        /// <summary>time at which the last streaming session was completed</summary>
        private float m_fHighestCheckedGoodId;
        /// <summary>true while there is nothing to stream</summary>
        private bool m_bNoScenesLoading;
        /// <summary>true while a non-additive scene is being loaded</summary>
        private bool m_bNonAdditiveSceneLoading;
        /// <summary>number of consecutive updates without pending bundle requests</summary>
        private int m_iReadyButStillCounter;
        XmlPrecachedBundles m_currentPrecachedBundles;
        XmlAppSceneImport m_currentLoadToSceneImport;
        #endregion

        /// <summary>All current bundle entries mapped to their assetbundle id</summary>
        private Dictionary<string, BundleEntry> m_bundles = new Dictionary<string, BundleEntry>();
        /// <summary>Callbacks which are scheduled to be executed as soon as all loading done</summary>
        private List<PostLoadingEntry> m_vPostAction = new List<PostLoadingEntry>();

        /// <summary>Keeps track of all assets marked as currently used so that they won't be unloaded in DeleteUnusedAssets</summary>
        private static Dictionary<UnityEngine.Object, int> s_assetList = new Dictionary<UnityEngine.Object, int>();
        /// <summary>owners mapped to a list of assets which are owned by it. Used for clearing the owner's assets from the master asset list</summary>
        private static Dictionary<AdSlotHost, Dictionary<UnityEngine.Object, int> > s_assetOwners = new Dictionary<AdSlotHost, Dictionary<UnityEngine.Object, int> >();

        public XmlAppSceneImport CurrentSceneImport
        {
            get
            {
                return m_currentLoadToSceneImport;
            }
            private set
            {
                m_currentLoadToSceneImport = value;
            }
        }

        public XmlPrecachedBundles PrecachedBundles
        {
            get
            {
                if ((!Application.isEditor) && m_currentPrecachedBundles == null)
                {
                    m_currentPrecachedBundles = XmlTools.LoadXml<XmlPrecachedBundles>(PrecachedBundlesFile, true);
                }

                return m_currentPrecachedBundles;
            }
        }

        /// <summary>
        /// True in the editor when the update manager is disabled. Assets are then served directly from the project.
        /// </summary>
        public static bool UsesLocalBundles
        {
            get
            {
                if (!Application.isEditor)
                {
                    return false;
                }

                return !Global.CachedSettings.GsEnableUpdateManager;
            }
        }

        protected bool SupportsVersionedCache
        {
            get
            {
                return !(Global.TargetPlatform == MagicPlatform.WEBPLAYER);
            }
        }

        /// <summary>
        /// Unloads all asset bundles and unregisters all bundle entries and post loading actions.
        /// </summary>
        public override void Shutdown()
        {
            Scheduler.FlushPrioritizedExecutions();

            base.Shutdown();

            foreach (BundleEntry entry in m_bundles.Values)
            {
                if (entry.LoadedBundle != null)
                {
                    // ReSharper disable once RedundantArgumentName
                    entry.LoadedBundle.Unload(unloadAllLoadedObjects: true);
                }
            }
            m_bundles.Clear();
            m_vPostAction.Clear();
        }
        public override void ResetState()
        {
            base.ResetState();

            m_iAllowedStartsTotal = MAX_LOADING_THREADS;
            m_fHighestCheckedGoodId = 0;
            m_bNoScenesLoading = true;
            m_bNonAdditiveSceneLoading = false;
            m_iReadyButStillCounter = 0;
        }

        /// <summary>
        /// Triggers the actual loading of requested bundles. This is done with a limited number of
        /// parallel downloads. After a bundle has been loaded, scene loading is triggered for requested scenes.
        /// After all this is done, the updates are stopped again.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (m_bNoScenesLoading)
            {
                return;
            }
            UpdateManager updateManager = ServiceLocator.Get<UpdateManager>();
            if (!updateManager.IsReady())
                return;

            List<Action> onBundlesLoadedActions = new List<Action>();
            var bundlesToUnload = new List<string>();

            var downloadingBundles = startPendingDownloads(bundlesToUnload);

            foreach (BundleEntry entry in downloadingBundles)
            {
                CheckStatus(entry, bundlesToUnload);
            }

            foreach (BundleEntry entry in m_bundles.Values)
            {
                startOrContinueLoadingBundle(entry, onBundlesLoadedActions, bundlesToUnload);
            }

            // unload all bundles marked for unloading
            bundlesToUnload.ForEach(removeEntry);

            onBundlesLoadedActions.ForEach(InvokeAction);

            stopIfBundlesAndActionsCompleted();
        }

        /// <summary>
        /// Requests that a specific action is done after all of the loading has finished
        /// </summary>
        /// <param name="caller">state which scheduled the action</param>
        /// <param name="actionName">name of the action used for logging</param>
        /// <param name="action">the action, its return value tells whether it was successful</param>
        /// <param name="onBundlesLoaded">callback which will be called if the action succeeded</param>
        /// <param name="onFail">callback which will be called if the action failed or was cancelled</param>
        public void SchedulePostLoadingAction(ServiceLocator caller, string actionName, PostLoadingAction action, Action onBundlesLoaded, Action onFail)
        {
            m_bNoScenesLoading = false;

            Global.LogCategoryMessage(LogCat.STREAMING, "State '" + caller + "' scheduled PostLoadingAction " + actionName, null);
            m_vPostAction.Add(new PostLoadingEntry(caller, action, onBundlesLoaded, onFail));
        }

        /// <summary>
        /// Gets content of a bundle
        /// </summary>
        public string[] GetBundleContent(string bundleId, bool logOnError = true)
        {
            if (UsesLocalBundles)
            {
                return GetBundleContentViaAssetDatabase(bundleId, logOnError);
            }

            BundleEntry entry;
            if (!m_bundles.TryGetValue(bundleId, out entry))
            {
                if (logOnError)
                    Global.LogErrorCategory(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleId + "' not known", null);
                return null;
            }

            TextAsset indexAsset;
            if (entry.IsLocal)
            {
                if (Application.isEditor)
                {
                    return GetBundleContentViaAssetDatabase(bundleId, logOnError);
                }
                indexAsset = Resources.Load(PrecachedBundlesFolder.Replace("Assets/Resources/", string.Empty) + "/" + entry.BundleName + "__INDEX__") as TextAsset;
            }
            else
            {
                if (entry.LoadedBundle == null)
                {
                    if (logOnError)
                        Global.LogErrorCategory(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleId + "' not loaded", null);
                    return null;
                }
                indexAsset = entry.LoadedBundle.Load("__INDEX__.xml") as TextAsset;
            }

            if (indexAsset == null)
            {
                if (logOnError)
                    Global.LogErrorCategory(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleId + "' does not contain an index", null);
                return null;
            }

            var index = XmlTools.LoadXmlFromString(indexAsset.text, null, true, null) as XmlAssetBundleContent;
            if (index == null)
            {
                if (logOnError)
                    Global.LogErrorCategory(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleId + "' could not deserialize index", null);
                return null;
            }

            return index.Names;
        }

        /// <summary>Returns the version of a registered bundle or -1 if the bundle is not known</summary>
        public int GetBundleVersion(string streamingAssetBundleId)
        {
            BundleEntry e;

            if (!m_bundles.TryGetValue(streamingAssetBundleId, out e))
            {
                return -1;
            }

            return e.Version;
        }

        /// <summary>
        /// Gets info in how far the loading is (bundle bytes loaded and post loading actions executed)
        /// </summary>
        /// <param name="bundlesCount">how many bundle bytes were already loaded</param>
        /// <param name="totalBundlesCount">how many bundle bytes are requested in total</param>
        /// <param name="actionsCount">number of actions which were already executed</param>
        /// <param name="totalActionsCount">number of actions which were requested in total</param>
        public void GetLoadCounts(out int bundlesCount, out int totalBundlesCount, out int actionsCount, out int totalActionsCount)
        {
            bundlesCount = 0;
            totalBundlesCount = 0;

            // downloads without pending requests are only counted if something else is still loading
            int bundlesCountAtStarts = 0;
            int totalBundlesCountAtStarts = 0;

            actionsCount = m_iUnloadCount;
            totalActionsCount = m_iUnloadCount;

            foreach (BundleEntry entry in m_bundles.Values.Where(StartedAtOrAfterPostLoadingMessageStart))
            {
                bool iHaveMyOwnMessages = (entry.Requests == null || entry.Requests.Count == 0) && entry.Download != null;

                totalActionsCount++;

                if (entry.Requests == null || entry.Requests.Count == 0)
                {
                    actionsCount++;
                }

                if (entry.IsVersionCached || entry.IsLocal)
                {
                    continue;
                }

                int pseudoProgress = 0;
                if (entry.Download != null)
                {
                    pseudoProgress = (int)(entry.Download.progress * entry.BundleSize);
                }
                else if (entry.State == BundleState.Loaded)
                {
                    pseudoProgress = entry.BundleSize;
                }

                if (iHaveMyOwnMessages)
                {
                    totalBundlesCountAtStarts += entry.BundleSize;
                    bundlesCountAtStarts += pseudoProgress;
                }
                else
                {
                    totalBundlesCount += entry.BundleSize;
                    bundlesCount += pseudoProgress;
                }
            }
            if (totalBundlesCount != bundlesCount)
            {
                totalBundlesCount += totalBundlesCountAtStarts;
                bundlesCount += bundlesCountAtStarts;
            }

            foreach (var a in m_vPostAction)
            {
                totalActionsCount++;

                if (a.IsCompleted)
                {
                    actionsCount++;
                }
            }
        }

        /// <summary>
        /// returns the fraction of the given bundles which are now loaded, 0f: none, 1f: all
        /// Use this function to update progress bars etc.
        /// </summary>
        /// <returns>A values between 0f and 1f which indicated how much of the bundles is loaded</returns>
        /// <param name='sceneNames'>
        /// ids of the requested bundles
        /// </param>
        public float GetLoadProgress(string[] sceneNames)
        {
            float fraction = 0f;
            int validNames = 0;

            foreach (var sceneName in sceneNames)
            {
                if (!m_bundles.ContainsKey(sceneName))
                {
                    Global.Assert(false);
                    continue;
                }

                BundleEntry entry = m_bundles[sceneName];

                if (entry.LoadedBundle != null || (entry.IsLocal && entry.State == BundleState.Loaded))
                {
                    fraction += 1;
                }
                else if (entry.Download != null)
                {
                    fraction += entry.Download.progress;
                }

                validNames++;
            }

            if (validNames == 0)
            {
                // nothing to wait for, report as finished
                return 1f;
            }
            return fraction / validNames;
        }
        /// <summary>
        ///  Loads an asset and marks it as used.
        /// </summary>
        /// <returns>
        ///  the Object with the specified name from the loaded bundles or resources,
        ///  or null if no asset of the specified name could be found.
        /// </returns>
        /// <param name='owner'>
        /// this object will be registered as owner of the asset.
        /// </param>
        /// <param name='name'>
        /// the name of the asset
        /// </param>
        public static UnityEngine.Object LoadTrackedAsset(AdSlotHost owner, string name)
        {
            UnityEngine.Object ret = ServiceLocator.Get<AssetBundleManager>().GetBundledAsset(name);

            if (ret != null)
            {
                MarkAssetUsed(ret, owner);

                return ret;
            }

            if (!Configuration.AppConfig.HasSection<XmlAppSectionDependencies>())
            {
                return null;
            }
            int i = name.IndexOf('/');
            if (i < 0)
            {
                return null;
            }

            string pureAssetName = name.Remove(i);
            string pathFromDependency = name.Substring(i + 1);

            XmlAppSectionDependencies deps = Configuration.AppConfig.GetSection<XmlAppSectionDependencies>();
            foreach (string dependencyName in deps.Dependencies)
            {
                ret = ServiceLocator.Get<AssetBundleManager>().GetBundledAsset(pureAssetName + "/" + dependencyName + "/" + pathFromDependency);
                if (ret != null)
                {
                    MarkAssetUsed(ret, owner);

                    return ret;
                }
            }

            return null;
        }

        /// <summary>
        /// Requests loading of a scene. The scene is loaded as soon as its containing bundle is available.
        /// </summary>
        public void LoadScene(ServiceLocator state, string sceneId, Action onLoaded, Action onFail, bool additive)
        {
            XmlAppSceneBundle sceneBundle;
            XmlAppSceneImport sceneImport = ServiceLocator.Get<AppConfig>().Package.Scenes.FirstOrDefault(x => x.GetSceneId().Equals(sceneId));
            if (sceneImport != null)
            {
                sceneBundle = new XmlAppSceneBundle();
                sceneBundle.Id = sceneId;
                sceneBundle.Scenes = new XmlAppSceneImport[] { sceneImport };
            }
            else if (ContainingSceneBundleExists(sceneId, out sceneBundle))
            {
                sceneImport = sceneBundle.GetSceneImport(sceneId);
            }
            else
            {
                Global.LogWarningCategory(LogCat.STREAMING, "LoadScene, sceneId '" + sceneId + "' not configured, check packages.xml / bundles.xml", null);
                sceneImport = new XmlAppSceneImport();
                sceneImport.ResourcePath = sceneId;
                sceneImport.SceneId = sceneId;
                sceneBundle = new XmlAppSceneBundle();
                sceneBundle.Id = sceneId;
                sceneBundle.Scenes = new XmlAppSceneImport[] { sceneImport };
            }

            if (!additive)
            {
                if (m_bNonAdditiveSceneLoading)
                {
                    Global.LogErrorCategory(LogCat.STREAMING, "LoadScene additive=false was called while another non-additive scene was still not done loading.", null);
                    return;
                }
                m_bNonAdditiveSceneLoading = true;
            }
            registerContainingBundle(sceneBundle, new SceneLoadRequest(state, onLoaded, onFail, sceneImport, additive));
        }

        /// <summary>
        /// Requests loading of an asset bundle.
        /// </summary>
        public void QueueBundleLoad(ServiceLocator state, string bundleId, Action onLoaded, Action onFail)
        {
            registerBundleId(bundleId, new LoadRequest(state, onLoaded, onFail));
        }

        /// <summary>
        /// Returns the source of the file mapping which targets the given path in the selected package.
        /// </summary>
        public static string ResolveFileMapping(string target, bool returnTargetIfUnmapped = false)
        {
            string selectedPackage = Global.SettingsDialog.BsSelectedPackage;
            XmlAppPackage package = Configuration.AppConfig.GetSection<XmlAppSectionPackages>().GetPackageTemplate(Global.BuildTarget, selectedPackage);
            if (package == null || package.Preprocessing == null || package.Preprocessing.FileMappings == null)
            {
                return returnTargetIfUnmapped ? target : null;
            }

            string source = package.Preprocessing.FileMappings
                .Where(x => x.Target.Equals(target) && (x.Platforms == null || BuildTargetExtensions.ContainsTarget(x.Platforms, Global.BuildTarget)))
                .Select(x => x.Source)
                .FirstOrDefault();
            return (returnTargetIfUnmapped && string.IsNullOrEmpty(source)) ? target : source;
        }

        /// <summary>
        /// Deletes every asset held by owner from the master asset list and removes him from the s_assetOwner dictionary
        /// </summary>
        /// <param name="owner">owner which's references are to be deleted</param>
        public static void ReleaseOwnerAssets(AdSlotHost owner)
        {
            if (s_assetOwners.ContainsKey(owner))
            {
                Dictionary<UnityEngine.Object, int> ownersAssets = s_assetOwners[owner];
                foreach (var kvp in ownersAssets)
                {
                    UnityEngine.Object obj = kvp.Key;
                    if (s_assetList.ContainsKey(obj))
                    {
                        s_assetList[obj] -= kvp.Value;
                    }
                }
                s_assetOwners.Remove(owner);
            }
        }
        /// <summary>
        /// marks this asset as used
        /// </summary>
        /// <param name="o">Asset which needs to stay</param>
        /// <param name="owner">Owner which keeps track on the asset</param>
        public static void MarkAssetUsed(UnityEngine.Object o, AdSlotHost owner)
        {
            if (o != null && owner != null)
            {
                if ((o is GameObject))
                {
                    Global.LogWarning("SetUsedAsset: " + o.name + " owned by " + owner + " is a GameObject. Don't keep track of this in AssetBundleManager", null);
                    return;
                }
                if (!s_assetOwners.ContainsKey(owner))
                {
                    var assetOwners = new Dictionary<UnityEngine.Object, int>();
                    assetOwners.Add(o, 1);
                    s_assetOwners.Add(owner, assetOwners);
                }
                else if (!s_assetOwners[owner].ContainsKey(o))
                {
                    s_assetOwners[owner].Add(o, 1);
                }
                else
                {
                    s_assetOwners[owner][o]++;
                }

                if (s_assetList.ContainsKey(o))
                {
                    s_assetList[o]++;
                }
                else
                {
                    s_assetList.Add(o, 1);
                }
            }
        }

        /// <summary>
        /// Cancels the request of a state for a bundle whose download has not started yet.
        /// </summary>
        public void CancelBundleRequest(ServiceLocator state, string bundleId)
        {
            if (UsesLocalBundles)
                return;

            BundleEntry entry;

            if (!m_bundles.TryGetValue(bundleId, out entry))
            {
                return;
            }

            if (entry.State == BundleState.Idle)
            {
                LoadRequest request = entry.Requests.Find(x => x.State == state);

                if (request != null)
                {
                    entry.Requests.Remove(request);

                    var sceneRequest = request as SceneLoadRequest;
                    if (sceneRequest != null && !sceneRequest.IsAdditive)
                    {
                        m_bNonAdditiveSceneLoading = false;
                    }
                    request.CancelCallback.Invoke();

                    if (entry.Requests.Select(x => !x.IsCompleted).Count() == 0)
                    {
                        m_bundles.Remove(bundleId);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the request of a state for a scene whose bundle has not been loaded yet.
        /// </summary>
        public void StopLoadingScene2(ServiceLocator state, string sceneId)
        {
            XmlAppSceneBundle sceneBundle;
            if (!ContainingSceneBundleExists(sceneId, out sceneBundle))
            {
                return;
            }
            if (UsesLocalBundles)
            {
                return;
            }
            BundleEntry entry;
            if (!m_bundles.TryGetValue(sceneBundle.Id, out entry))
            {
                return;
            }

            var sceneEntry = entry as SceneBundleEntry;
            if (sceneEntry == null)
            {
                Global.Fail("StopLoadingScene(" + state.GetType().Name + "," + sceneId + "): SceneBundleEntry expected");
                return;
            }

            if (sceneEntry.State == BundleState.Downloading || sceneEntry.State == BundleState.Idle)
            {
                // a running download cannot be stopped, so the entry is kept while downloading
                bool progress = false;
                if (sceneEntry.Download != null)
                    progress = true;

                SceneLoadRequest searched_action = sceneEntry.Requests.OfType<SceneLoadRequest>().Where(x => x.State == state && x.SceneImport.GetSceneId().Equals(sceneId)).FirstOrDefault();

                if (searched_action != null)
                {
                    sceneEntry.Requests.Remove(searched_action);
                    if (!searched_action.IsAdditive)
                    {
                        m_bNonAdditiveSceneLoading = false;
                    }
                    searched_action.CancelCallback.Invoke();
                    if (sceneEntry.Requests.Select(x => !x.IsCompleted).Count() == 0 && !progress)
                    {
                        Global.LogCategoryMessage(LogCat.STREAMING, "removing bundle " + sceneBundle.Id, null);
                        var removed = m_bundles.Remove(sceneBundle.Id);
                        Global.Assert(removed);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a task from the post actions list, so it won't be executed.
        /// </summary>
        /// <param name="action">PostLoadingAction to remove</param>
        public void StopPostLoadingAction(PostLoadingAction action)
        {
            PostLoadingEntry searchedActionItem = m_vPostAction.FirstOrDefault(x => x.PostLoadingAction == action);
            if (searchedActionItem == null)
            {
                Global.LogErrorCategory(LogCat.STREAMING, "StopPostLoadingAction: action not found", null);
                return;
            }
            m_vPostAction.Remove(searchedActionItem);
            searchedActionItem.CancelCallback.Invoke();
        }

        /// <summary>
        /// Unloads an asset bundle.
        /// But makes sure that the bundle is not in use currently.
        /// </summary>
        /// <param name="bundleNameId">Id of the bundle</param>
        public void UnloadBundle2(string bundleNameId)
        {
            BundleEntry entry;
            if (!m_bundles.TryGetValue(bundleNameId, out entry))
            {
                Global.LogWarningCategory(LogCat.STREAMING, "UnloadBundle(" + bundleNameId + "): asset bundle not loaded", null);
                return;
            }
            unloadBundle(entry);
        }

        /// <summary>
        /// Deletes unused assets. Assets must be released by ReleaseOwnerAssets to be deleted.
        /// </summary>
        public static void DeleteUnusedAssets()
        {
            var tobeRemoved = new List<UnityEngine.Object>();

            foreach (var v in s_assetList)
            {
                if (v.Value > 0)
                {
                    Global.LogCategoryMessage(LogCat.ASSET_REFCOUNTING, "could not delete asset " + v.Key + ", ref count = " + v.Value, null);
                }
                if (v.Value <= 0)
                {
                    tobeRemoved.Add(v.Key);
                }
            }

            Global.LogCategory(LogCat.ASSET_REFCOUNTING, "removing " + tobeRemoved.Count + " assets");
            foreach (var obj in tobeRemoved)
            {
                s_assetList.Remove(obj);
                Resources.UnloadAsset(obj);
            }
        }

        #region privates
        /// <summary>
        /// Executes the post loading actions once no bundle requests are pending and stops the updates after all of them are done
        /// </summary>
        private void stopIfBundlesAndActionsCompleted()
        {
            var noRequestsPending = true;
            foreach (var b in m_bundles.Values)
            {
                if (b.Requests.Count > 0)
                {
                    noRequestsPending = false;
                }
            }

            if (noRequestsPending)
            {
                m_iReadyButStillCounter++;
            }
            else
            {
                m_iReadyButStillCounter = 0;
            }

            if (m_iReadyButStillCounter <= MAX_LOADING_THREADS + 1)
            {
                return;
            }

            PostLoadingEntry read = m_vPostAction.FirstOrDefault(x => !(x.IsCompleted));
            if (read != null)
            {
                double time = Global.ElapsedTime;

                Global.LogCategoryMessage(LogCat.STREAMING, "starting postloading action for State " + read.State, null);
                read.IsCompleted = true;

                bool succeeded = read.PostLoadingAction.Invoke();

                Global.LogCategoryMessage(LogCat.STREAMING, "finished postloading action for State " + read.State + " in " + (Global.ElapsedTime - time).ToString("0.00") + "s", null);

                if (succeeded)
                {
                    read.CompleteCallback.Invoke();
                }
                else
                {
                    read.CancelCallback.Invoke();
                }
                m_vPostAction.RemoveAt(0);
            }

            if (m_vPostAction.All(x => x.IsCompleted))
            {
                m_bNoScenesLoading = true;
                m_vPostAction.Clear();
                m_fHighestCheckedGoodId = Global.ElapsedTime;
                Configuration.GameMessage.Broadcast(new ReadyState(), true);
                m_iUnloadCount = 0;
            }
        }

        /// <summary>
        /// Starts downloads of idle bundles as long as download slots are free
        /// </summary>
        /// <returns>The bundles which are currently downloading.</returns>
        private List<BundleEntry> startPendingDownloads(List<string> bundlesToUnload)
        {
            var downloadingBundles = m_bundles.Values.Where(entry => entry.State == BundleState.Downloading).ToList();

            int maxDownloads = Math.Min(MAX_LOADING_THREADS, m_iAllowedStartsTotal);
            int freeSlots = maxDownloads - downloadingBundles.Count();
            if (freeSlots > 0)
            {
                foreach (BundleEntry entry in m_bundles.Values.Where(x => x.State == BundleState.Idle).Take(freeSlots))
                {
                    if (StartDownload(entry))
                    {
                        downloadingBundles.Add(entry);
                    }
                    else
                    {
                        foreach (var request in entry.Requests)
                        {
                            var sceneRequest = request as SceneLoadRequest;
                            if (sceneRequest != null && !sceneRequest.IsAdditive)
                            {
                                m_bNonAdditiveSceneLoading = false;
                            }
                            request.CancelCallback.Invoke();
                        }
                        entry.Requests.Clear();
                        bundlesToUnload.Add(entry.BundleName);
                    }
                }
            }
            return downloadingBundles;
        }


        /// <summary>
        /// Removes an entry from m_bundles
        /// </summary>
        private void removeEntry(string bundleId)
        {
            m_bundles.Remove(bundleId);
        }

        private static void InvokeAction(Action action)
        {
            action();
        }
        /// <summary>
        /// Handles the requests of a loaded bundle: completes plain requests and starts or finishes scene loading.
        /// </summary>
        private void startOrContinueLoadingBundle(BundleEntry entry, List<Action> bundlesLoadedActions, List<string> bundlesToBeUnloaded)
        {
            if (entry.State != BundleState.Loaded)
                return;

            foreach (LoadRequest action in entry.Requests)
            {
                if (action.IsCompleted)
                    continue;
                if (Application.isEditor || Global.IsRuntimeFlagEnabled(AdConfig.SimulateStreaming))
                {
                    if (Global.invalidBundleNames != null && Global.invalidBundleNames.Contains(entry.BundleName))
                    {
                        bundlesLoadedActions.Add(action.CancelCallback);
                        action.IsCompleted = true;
                        continue;
                    }
                }
                var sceneAction = action as SceneLoadRequest;
                if (sceneAction == null)
                {
                    bundlesLoadedActions.Add(action.CompleteCallback);
                    action.IsCompleted = true;
                }
                else if (!sceneAction.IsAsyncStarted)
                {
                    // additive scenes wait until a pending non-additive scene has been loaded
                    if (sceneAction.IsAdditive && m_bNonAdditiveSceneLoading)
                    {
                        continue;
                    }

                    sceneAction.LoadStartTime = Global.ElapsedTime;

                    if (entry.IsLocal && !Application.isEditor)
                    {
                        sceneAction.SceneName = sceneAction.SceneImport.GetResourceId() + PrecachedSuffix;
                    }
                    else
                    {
                        sceneAction.SceneName = sceneAction.SceneImport.GetResourceId();
                    }

                    if (AssetLoader.IsBlocking())
                        LoadSceneBlocking(sceneAction);
                    else if (m_iAllowedStartsTotal > 0)
                        LoadBundleWithApplicationScene(sceneAction, bundlesLoadedActions);
                }
                else if (sceneAction.AsyncOperation != null && sceneAction.AsyncOperation.isDone)
                {
                    ContainingBundleLoaded(sceneAction);
                    bundlesLoadedActions.Add(sceneAction.CompleteCallback);
                }
            }
            entry.Requests.RemoveAll(x => x.IsCompleted);

            // scene bundles are unloaded as soon as nobody needs them anymore
            if (entry.Requests.Count == 0 && entry is SceneBundleEntry)
            {
                if (entry.LoadedBundle != null)
                {
                    entry.LoadedBundle.Unload(Application.isEditor);
                }
                bundlesToBeUnloaded.Add(entry.BundleName);
                m_iUnloadCount++;
            }
        }
        private UnityEngine.Object GetBundledAsset(string name)
        {
            if (UsesLocalBundles)
            {
                return GetAssetViaAssetDatabase("Assets/" + name);
            }

            // strip .extension
            var assetBaseName = name;
            var dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                assetBaseName = name.Remove(dot);
            }
            string bundledAssetResourceName = BundledAssetPrefix + "/" + name;
            {
                var ret = Resources.Load(assetBaseName);
                if (ret != null)
                {
                    return ret;
                }
            }
            {
                var containingBundle = m_bundles.Values.Where(bundle => bundle.LoadedBundle != null && bundle.LoadedBundle.Contains(bundledAssetResourceName)).FirstOrDefault();
                if (containingBundle != null)
                {
                    return containingBundle.LoadedBundle.Load(bundledAssetResourceName);
                }
            }
            {
                if (Application.isEditor)
                    return GetAssetViaAssetDatabase(string.Concat("Assets/", name));

                var assetPath = PrecachedBundlesFolder + "/" + assetBaseName;
                assetPath = assetPath.Replace("Assets/Resources/", string.Empty);
                return Resources.Load(assetPath);
            }
        }

        private string[] GetBundleContentViaAssetDatabase(string bundleId, bool logOnError = true)
        {
            XmlAppPackage package = ServiceLocator.Get<AppConfig>().Package;

            #region logging
            if (package == null)
            {
                Global.LogErrorCategory(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + bundleId + "'): package is null", null);
                return null;
            }

            if (package.Bundles == null)
            {
                Global.LogErrorCategory(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + bundleId + "'): no bundles defined for package " + package.TemplateId, null);
                return null;
            }

            bool bDefined = false;
            foreach (XmlAppBundleImport bundle in package.Bundles)
            {
                if (bundle.Id.Equals(bundleId))
                {
                    bDefined = true;
                }
            }

            if (!bDefined)
            {
                if (logOnError)
                    Global.LogErrorCategory(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + bundleId + "'): bundle not defined for package " + package.TemplateId, null);
                return null;
            }
            #endregion

            XmlAppBundle bundle2 = Configuration.AppConfig.GetSection<XmlAppSectionBundles>().GetBundle(Global.BuildTarget, bundleId);
            var assetBundle = bundle2 as XmlAppAssetBundle;
            if (assetBundle == null)
            {
                if (logOnError)
                    Global.LogErrorCategory(LogCat.STREAMING, "bundle " + bundleId + " is not an asset bundle", null);
                return null;
            }

            var collectedAssets = new List<string>();
            foreach (XmlAppAssetBundleDirectory dir in assetBundle.Directories)
            {
                const string prefix = "Assets/";
                collectedAssets.AddRange(Global.GetDirectoryContent2(prefix + dir.Directory, dir.NoSubdirectories).Where(name => !name.EndsWith(".meta")).Select(name => name.Substring(prefix.Length)));
            }

            return collectedAssets.ToArray();
        }

        /// <summary>
        /// generates the location of a bundle next to the application
        /// </summary>
        private void GenerateAssetBundleResourcePath(string bundleId, out string resourceBundlePath, out int bundleSize)
        {
            // if loading from local disk, the path needs to be prefixed with: "file://"
            string bundlePath = "file://" + Application.dataPath;

            if (Application.isWebPlayer)
            {
                // Application.absoluteURL looks like xyz.html?param1=value1&param2=value2
                // we need to remove that to be able to resolve the assets folder
                bundlePath = Application.absoluteURL;
                int sep = bundlePath.IndexOf('?');
                if (sep > 0)
                {
                    bundlePath = bundlePath.Remove(sep);
                }
                sep = bundlePath.LastIndexOf('/');
                if (sep < 0)
                {
                    Global.Fail("could not parse Application.absoluteURL");
                    bundlePath = string.Empty;
                }
                else
                {
                    bundlePath = bundlePath.Remove(sep);
                }
            }

            string bundlePackage = ServiceLocator.Get<AppConfig>().PackageName + ".Bundles";

            string folder;
            if (Application.isWebPlayer)
            {
                folder = "../" + bundlePackage;
            }
            else
            {
                // the bundle path may be overridden on the command line
                folder = Global.GetCommandLineValue("bundlepath");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Global.IsEditorOrMacStandalone ? "../../../" + bundlePackage : "../../" + bundlePackage;
                }
            }

            const int DEFAULT_BUNDLE_SIZE = 10 * 1024 * 1024;
            bundleSize = DEFAULT_BUNDLE_SIZE;
            bundlePath = bundlePath + "/" + folder;
            resourceBundlePath = bundlePath + "/" + bundleId + ".unity3d";
        }

        private bool bundleIdPrecached(string bundleId)
        {
            if (Application.isEditor)
            {
                var packages = Configuration.AppConfig.GetSection<XmlAppSectionPackages>();
                var p = packages.GetPackageTemplate(Global.BuildTarget, ServiceLocator.Get<AppConfig>().PackageName);
                return p.Bundles.Any(x => x.Id.Equals(bundleId) && x.GetDeployType(Global.BuildTarget) == XmlAppBundleImport.DeployType.PRECACHED);
            }
            {
                if (PrecachedBundles == null || !(PrecachedBundles.AssetBundles.Contains(bundleId)))
                {
                    return false;
                }
            }
            return true;
        }

        private bool ContainingSceneBundleExists(string sceneId, out XmlAppSceneBundle sceneBundle)
        {
            sceneBundle = null;
            XmlAppPackage package = ServiceLocator.Get<AppConfig>().Package;
            if (package == null)
            {
                Global.LogWarningCategory(LogCat.STREAMING, "GetSceneBundle: package " + ServiceLocator.Get<AppConfig>().PackageName + " not configured", null);
                return false;
            }

            var xmlAppSectionBundles = Configuration.AppConfig.GetSection<XmlAppSectionBundles>();
            var foundEverything =
                from bundle in xmlAppSectionBundles.Bundles.OfType<XmlAppSceneBundle>()
                from bundleImport in package.Bundles
                where bundle.Id.Equals(bundleImport.Id) &&
                bundle.IsPlatformSupported(Global.BuildTarget) &&
                bundle.Scenes.Any(x => x.GetSceneId().Equals(sceneId))
                select bundle;
            sceneBundle = foundEverything.FirstOrDefault();
            return (sceneBundle != null);
        }

        private bool scenesExistInSingleBundle(XmlAppSceneBundle bundle)
        {
            if (PrecachedBundles == null || PrecachedBundles.Scenes == null)
            {
                return false;
            }

            return bundle.Scenes.All(x => scenesExists(x));
        }

        private UnityEngine.Object GetAssetViaAssetDatabase(string assetName)
        {
            // in the editor we serve it from our bundle configurations
            var bundledResource = ResolveFileMapping(assetName, false);
            if (bundledResource != null)
            {
                var original = AssetLoader.LoadAsset(bundledResource);
                if (original != null)
                {
                    return original;
                }

                Global.LogWarningCategory(LogCat.STREAMING, "asset '" + assetName + "': file mapping source " + bundledResource + " could not be found", null);
            }

            return AssetLoader.LoadAsset(assetName);
        }

        private void LoadSceneBlocking(SceneLoadRequest action)
        {
            double startTime = Global.ElapsedTime;

            action.IsAsyncStarted = true;

            CurrentSceneImport = action.SceneImport;
            if (action.IsAdditive)
            {
                Application.LoadLevelAdditive(action.SceneName);
            }
            else
            {
                Application.LoadLevel(action.SceneName);
            }

            var diff = Global.ElapsedTime - startTime;
            Global.LogCategoryMessage(LogCat.STREAMING, "State '" + action.State + "' requested scene '" + action.SceneName + "', loaded from AssetDatabase or Assets/Resources (blocking) in " + diff.ToString("0.000") + "s", null);

            Scheduler.InvokeAfterEndOfFrame(() => MarkContainingBundle(action), 1);
        }
        private void LoadBundleWithApplicationScene(SceneLoadRequest action, List<Action> bundlesLoaded)
        {
            CurrentSceneImport = action.SceneImport;
            action.AsyncOperation = action.IsAdditive ? Application.LoadLevelAdditiveAsync(action.SceneName) : Application.LoadLevelAsync(action.SceneName);
            if (action.AsyncOperation == null)
            {
                CurrentSceneImport = null;
                action.IsCompleted = true;
                Global.LogCategoryMessage(LogCat.STREAMING, "Application.LoadLevel[Additive]Async failed", null);
                bundlesLoaded.Add(action.CancelCallback);

                if (!action.IsAdditive)
                {
                    m_bNonAdditiveSceneLoading = false;
                }
            }
            else
            {
                action.IsAsyncStarted = true;
                m_iAllowedStartsTotal -= 1;

                Global.LogCategoryMessage(LogCat.STREAMING, "starting async loading of scene '" + action.SceneName + "'", null);
            }
        }

        /// <summary>
        /// Starts an asynchronous download of a bundle.
        /// </summary>
        /// <returns><c>true</c>, if downloading the bundle was started, <c>false</c> otherwise.</returns>
        private bool StartDownload(BundleEntry entry)
        {
            entry.DownloadStartTime = Global.ElapsedTime;
            entry.State = BundleState.Downloading;

            if (entry.IsLocal)
            {
                // pseudo-download
                Global.LogCategoryMessage(LogCat.STREAMING, "starting to pseudo-download " + entry.BundleName, null);
            }
            else
            {
                Global.LogCategoryMessage(LogCat.STREAMING, "starting to download " + entry.BundleUrl + ", version=" + entry.Version, null);

                if (entry.Version < 0 || !SupportsVersionedCache)
                {
                    entry.Download = new WWW(entry.BundleUrl);
                }
                else
                {
                    entry.Download = WWW.LoadFromCacheOrDownload(entry.BundleUrl, entry.Version);
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the download status of an entry. Bundles available locally are "pseudo" downloaded,
        /// optionally with a simulated delay.
        /// </summary>
        private void CheckStatus(BundleEntry entry, List<string> bundlesToBeUnloaded)
        {
            double simulatedDelay = 0d;
            if (Global.IsRuntimeFlagEnabled(AdConfig.SimulateStreaming))
                simulatedDelay = Global.SettingsDialog.GsSimulateLoadDelay;
            double elapsed = Global.ElapsedTime - entry.DownloadStartTime;

            if (entry.IsLocal)
            {
                if (elapsed >= simulatedDelay)
                {
                    // pseudo-download
                    if (Application.isEditor)
                    {
                        var sectionBundles = Configuration.AppConfig.GetSection<XmlAppSectionBundles>();
                        if (sectionBundles.GetBundle(Global.BuildTarget, entry.BundleName) == null)
                        {
                            Global.LogCategoryMessage(LogCat.STREAMING, "assetbundle " + entry.BundleName + " pseudo-download failed, not defined in bundles.xml", null);
                            removeBundleAfterFailure(entry, bundlesToBeUnloaded);
                            return;
                        }
                    }
                    entry.State = BundleState.Loaded;
                    var diff = Global.ElapsedTime - entry.DownloadStartTime;
                    Global.LogCategoryMessage(LogCat.STREAMING, "assetbundle " + entry.BundleName + " pseudo-downloaded in " + diff.ToString("0.000") + "s", null);
                }
                return;
            }

            string loc = entry.Download.url;

            bool successFullLoading = true;
            if (entry.Download.error != null)
            {
                Global.LogCategoryMessage(LogCat.STREAMING, "AssetBundleManager: could not download asset " + entry.BundleName + ", version=" + entry.Version + ": " + entry.Download.error + " (url=" + loc + ")", null);
                entry.Download = null;
                successFullLoading = false;
            }
            else if (entry.Download.isDone)
            {
                entry.LoadedBundle = entry.Download.assetBundle;
                if (entry.LoadedBundle == null)
                {
                    Global.LogErrorCategory(LogCat.STREAMING, "AssetBundleManager: could not instantiate assetbundle for asset " + entry.BundleName + ", version=" + entry.Version + ", url=" + loc, null);
                }
                entry.Download = null;
            }

            // The download could have been deleted due to an error
            if (entry.Download == null)
            {
                if (successFullLoading && !(entry is SceneBundleEntry)) // scene bundle does not have to have a content-entry
                {
                    var content = GetBundleContent(entry.BundleName, logOnError: false);
                    if (content == null)
                    {
                        Global.LogCategoryMessage(LogCat.STREAMING, "AssetBundleManager: could not download asset " + entry.BundleName + ", version=" + entry.Version + ": empty bundle (download may failed)", null);
                        successFullLoading = false;
                    }
                }

                if (successFullLoading)
                {
                    entry.State = BundleState.Loaded;
                    double diff = Global.ElapsedTime - entry.DownloadStartTime;
                    Global.LogCategoryMessage(LogCat.STREAMING, "assetbundle " + entry.BundleName + " downloaded in " + diff.ToString("0.00") + "s from " + loc, null);
                }
                else
                {
                    removeBundleAfterFailure(entry, bundlesToBeUnloaded);
                }
            }
        }

        /// <summary>
        /// Marks a blocking scene load as done and signals its success
        /// </summary>
        /// <param name="action">request which triggered the scene loading</param>
        private void MarkContainingBundle(SceneLoadRequest action)
        {
            ContainingBundleLoaded(action);
            action.CompleteCallback.Invoke();
        }

        /// <summary>registers a new bundle in the internal m_bundles list</summary>
        private void registerBundleId(string bundleId, LoadRequest action)
        {
            m_bNoScenesLoading = false;
            BundleEntry bundle;
            if (!m_bundles.TryGetValue(bundleId, out bundle))
            {
                bundle = new BundleEntry(bundleId);
                if (registerEntry(bundle))
                {
                    m_bundles.Add(bundleId, bundle);
                }
                else
                {
                    action.CancelCallback.Invoke();
                    return;
                }
            }
            bundle.LastRequestTime = Global.ElapsedTime;
            bundle.Requests.Add(action);
        }

        /// <summary>registers a new scene bundle in the internal m_bundles list</summary>
        private void registerContainingBundle(XmlAppSceneBundle bundle, SceneLoadRequest action)
        {
            m_bNoScenesLoading = false;
            BundleEntry entry;
            if (!m_bundles.TryGetValue(bundle.Id, out entry))
            {
                entry = new SceneBundleEntry(bundle);
                if (registerEntry(entry))
                {
                    m_bundles.Add(bundle.Id, entry);
                }
                else
                {
                    action.CancelCallback.Invoke();
                    return;
                }
            }
            entry.LastRequestTime = Global.ElapsedTime;
            entry.Requests.Add(action);
        }

        private bool registerEntry(BundleEntry entry)
        {
            if (!getBundleEntryVersion(entry))
            {
                return false;
            }
            if (!entry.IsLocal && SupportsVersionedCache)
            {
                entry.IsVersionCached = Caching.IsVersionCached(entry.BundleUrl, entry.Version);
            }
            return true;
        }

        /// <summary>
        /// Gets meta data about a bundle from the package configuration or from the UpdateManager.
        /// <returns><c>true</c>, if the bundle can be loaded, <c>false</c> otherwise.</returns>
        /// </summary>
        /// <param name="entry">Bundle Entry </param>
        private bool getBundleEntryVersion(BundleEntry entry)
        {
            if (UsesLocalBundles)
            {
                entry.IsLocal = true;
                return true;
            }

            bool isUpdateManagerDownload = Global.CachedSettings.GsEnableUpdateManager;
            var sceneEntry = entry as SceneBundleEntry;

            if (sceneEntry != null)
            {
                if (scenesExistInSingleBundle(sceneEntry.SceneBundle))
                {
                    if (isUpdateManagerDownload)
                    {
                        var updateManager = ServiceLocator.Get<UpdateManager>();
                        var bundleInfoReceived = updateManager.GetBundleInfo(entry.BundleName, out entry.BundleUrl, out entry.Version, out entry.BundleSize);
                        entry.IsLocal = !bundleInfoReceived || entry.Version < 0 || entry.Version <= ServiceLocator.Get<AppConfig>().Loader.MainBundleVersion;
                    }
                    else
                    {
                        entry.IsLocal = true;
                    }
                    return true;
                }
                if (isUpdateManagerDownload)
                {
                    var updateManager = ServiceLocator.Get<UpdateManager>();
                    var bundleInfoReceived = updateManager.GetBundleInfo(entry.BundleName, out entry.BundleUrl, out entry.Version, out entry.BundleSize);
                    if (!bundleInfoReceived)
                    {
                        if (Application.isEditor)
                        {
                            entry.IsLocal = true;
                        }
                        else
                        {
                            Global.LogErrorCategory(LogCat.STREAMING, "ondemand scene bundle " + entry.BundleName + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
                            return false;
                        }
                    }
                }
                else
                {
                    GenerateAssetBundleResourcePath(entry.BundleName, out entry.BundleUrl, out entry.BundleSize);
                }
            }
            else
            {
                if (isUpdateManagerDownload)
                {
                    var updateManager = ServiceLocator.Get<UpdateManager>();
                    bool bundleInfoReceived = updateManager.GetBundleInfo(entry.BundleName, out entry.BundleUrl, out entry.Version, out entry.BundleSize);
                    var mainBundleVersion = ServiceLocator.Get<AppConfig>().Loader.MainBundleVersion;
                    if (!bundleInfoReceived || entry.Version <= mainBundleVersion)
                    {
                        if (bundleIdPrecached(entry.BundleName))
                        { // download failed (or we didn't even try), but bundle is on device
                            entry.Version = mainBundleVersion;
                            entry.IsLocal = true;
                        }
                        else if (!bundleInfoReceived)
                        { // download failed, not included in the application
                            Global.LogErrorCategory(LogCat.STREAMING, "ondemand asset bundle " + entry.BundleName + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
                            return false;
                        }
                        if (Application.isEditor)
                        {
                            entry.IsLocal = true;
                        }
                    }
                }
                else
                {
                    entry.Version = -1;
                    if (bundleIdPrecached(entry.BundleName))
                    {
                        entry.IsLocal = true;
                    }
                    else
                    {
                        GenerateAssetBundleResourcePath(entry.BundleName, out entry.BundleUrl, out entry.BundleSize);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Signals successfully loading a scene. Prints time and takes care of incrementing allowed loading operations
        /// </summary>
        /// <param name="action">Descriptor of the load scene operation </param>
        private void ContainingBundleLoaded(SceneLoadRequest action)
        {
            if (!action.IsAdditive)
            {
                m_bNonAdditiveSceneLoading = false;
            }
            CurrentSceneImport = null;
            m_iAllowedStartsTotal++;
            double diff = Global.ElapsedTime - action.LoadStartTime;
            Global.LogCategoryMessage(LogCat.STREAMING, "scene " + action.SceneImport.GetResourceId() + " loaded in " + diff.ToString("0.000") + "s", null);

            action.IsCompleted = true;
        }

        /// <summary>
        /// Handles failure to load a bundle
        /// </summary>
        /// <param name="entry">Entry which failed</param>
        private void removeBundleAfterFailure(BundleEntry entry, List<string> bundlesToBeUnloaded)
        {
            foreach (var pseudoEntry in entry.Requests)
            {
                {
                    SceneLoadRequest t = pseudoEntry as SceneLoadRequest;
                    if (t != null && !t.IsAdditive)
                    {
                        m_bNonAdditiveSceneLoading = false;
                    }
                }
                pseudoEntry.CancelCallback.Invoke();
            }

            entry.Requests.Clear();
            bundlesToBeUnloaded.Add(entry.BundleName);
        }

        /// <summary>
        /// Unloads a bundle unless it still has pending requests
        /// </summary>
        private void unloadBundle(BundleEntry entry)
        {
            if (entry.Requests.Count != 0)
            {
                if (!entry.Requests.All(x => x.IsCompleted))
                {
                    Global.LogErrorCategory(LogCat.STREAMING, "UnloadBundle(" + entry.BundleName + "): asset bundle still loading", null);
                    return;
                }
            }
            if (entry.LoadedBundle != null)
            {
                entry.LoadedBundle.Unload(Application.isEditor);
            }
            m_bundles.Remove(entry.BundleName);
        }

        private bool StartedAtOrAfterPostLoadingMessageStart(BundleEntry entry)
        {
            return entry.LastRequestTime >= m_fHighestCheckedGoodId;
        }

        private bool scenesExists(XmlAppSceneImport xmlAppSceneImport)
        {
            return PrecachedBundles.Scenes.Any(scene => scene.GetSceneId().Equals(xmlAppSceneImport.GetSceneId()));
        }
        #endregion
        /// <summary>
        /// Datastore for an assetBundle
        /// </summary>
        private class BundleEntry
        {
            public AssetBundle LoadedBundle;       // NULL until the download is done
            public string BundleName;              // human readable bundle ID, not the URL
            public int BundleSize;                 // file size of the bundle
            public bool IsVersionCached;           // whether this version of the bundle is already cached
            public bool IsLocal;                   // true, if the bundle is part of the application and not downloaded at all
            public double LastRequestTime;         // when was the bundle last requested
            public BundleState State;              // how far the request got
            public double DownloadStartTime;       // when did the download actually start
            public string BundleUrl;               // full location (for downloading) of the bundle
            public WWW Download;                   // NULL until a download is started
            public List<LoadRequest> Requests = new List<LoadRequest>();
            public int Version = -1;               // file version of the bundle

            // bundle id is not the URL
            public BundleEntry(string id)
            {
                this.BundleName = id;
                this.State = BundleState.Idle;
            }
        }

        /// <summary>Keeps track of what should be done after a bundle has arrived.</summary>
        private class LoadRequest : LoadCallbacks
        {
            public LoadRequest(ServiceLocator state, Action succ, Action fail)
                : base(state, succ, fail)
            {
            }
        }

        /// <summary>Action which is executed after all loading is done.</summary>
        private class PostLoadingEntry : LoadCallbacks
        {
            public PostLoadingAction PostLoadingAction;
            public PostLoadingEntry(ServiceLocator state, PostLoadingAction action, Action succ, Action fail)
                : base(
                    state,
                    succ,
                    fail)
            {
                PostLoadingAction = action;
            }
        }

        /// <summary>
        /// Callbacks of a request
        /// </summary>
        private class LoadCallbacks
        {
            /// <summary>Invoked if the request failed or was cancelled</summary>
            public Action CancelCallback;
            public bool IsCompleted;
            /// <summary>Invoked if the request succeeded</summary>
            public Action CompleteCallback;
            /// <summary>Which state made the request</summary>
            public ServiceLocator State;

            protected LoadCallbacks(ServiceLocator state, Action succ, Action fail)
            {
                State = state;
                CompleteCallback = succ;
                CancelCallback = fail;
            }
        }

        private class SceneBundleEntry : BundleEntry
        {
            public XmlAppSceneBundle SceneBundle;

            /// <summary>bundle id is not the URL!</summary>
            public SceneBundleEntry(XmlAppSceneBundle wannabe) : base(wannabe.Id)
            {
                SceneBundle = wannabe;
            }
        }

        /// <summary>Keeps track of a scene which should be loaded after its bundle has arrived.</summary>
        private class SceneLoadRequest : LoadRequest
        {
            public bool IsAsyncStarted;
            public bool IsAdditive;
            /// <summary>Unity async operation descriptor</summary>
            public AsyncOperation AsyncOperation;
            /// <summary>name of the scene which is loaded</summary>
            public string SceneName;
            /// <summary>descriptor for the scene </summary>
            public XmlAppSceneImport SceneImport;
            /// <summary>When was the scene triggered to be loaded</summary>
            public double LoadStartTime;
            public SceneLoadRequest(ServiceLocator state, Action succ, Action fail, XmlAppSceneImport scene, bool additive)
                : base(state, succ, fail)
            {
                SceneImport = scene;
                this.IsAdditive = additive;
            }
        }

        /// <summary>Reports the loading progress of a set of bundles.</summary>
        public class ProgressReporter
        {
            public string[] BundleIds;

            public ProgressReporter(IEnumerable<string> bundleIds)
            {
                BundleIds = bundleIds.ToArray();
            }

            public float Progress
            {
                get
                {
                    return ServiceLocator.Get<AssetBundleManager>().GetLoadProgress(BundleIds);
                }
            }
        }

        private enum BundleState
        {
            Idle = 0,
            Downloading = 1,
            Loaded = 2,
        }
    }
}
