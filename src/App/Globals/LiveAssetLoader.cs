/*
 * Downloads an encrypted, protobuf-serialized live-asset archive from the update URL, and serves
 * asset bytes by path from it and from archives added at runtime. LoadArchive starts at most one
 * WWW request at a time and queues callbacks. Update polls that request each frame, decrypts and
 * deserializes the result, caches it on disk on most platforms, broadcasts
 * LiveAssetsUpdatedMessage and then fires the queued callbacks. GetLiveAssetBytes falls back to
 * the disk cache or an empty archive, and tries version-prefixed paths before the bare path. An
 * ArchiveMessage starts another load.
 */
using System;
using System.Collections.Generic;
using Configuration;
using LightmapTransfer;
using AppControl;
using UnityEngine;
using Object = UnityEngine.Object;

namespace App.Globals
{
    public class LiveAssetLoader : ServiceLocator
    {
        public const string ArchiveFileName = "liveassets.par.bin";

        private const string StorageKey = "par";

        /// <summary>
        /// Set after a download completes without error; once it is true, LoadArchive starts no new
        /// request.
        /// </summary>
        public bool IsLoaded;

        /// <summary>
        /// Shared by all instances and replaced by each completed download; if it is null,
        /// GetLiveAssetBytes reloads it from the cache.
        /// </summary>
        private static LiveAssetArchive archive;

        /// <summary>
        /// Non-null while a request is in flight; Update clears it once the request is done.
        /// </summary>
        private WWW download;

        /// <summary>
        /// Searched before archive, in the order the archives were added.
        /// </summary>
        private static List<LiveAssetArchive> addedArchives = new List<LiveAssetArchive>();

        /// <summary>
        /// The argument is true only when the download reported an error; a deserialization failure
        /// still passes false.
        /// </summary>
        private event Action<bool> LoadFinished;

        /// <summary>
        /// Only the Windows web player and the Windows editor skip the disk cache.
        /// </summary>
        private static bool UsesPersistentCache()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsWebPlayer:
                case RuntimePlatform.WindowsEditor:
                    return false;
                default:
                    return true;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            this.LoadArchive(null);
            Get<ArchiveMessage>().AddSyncHandler(new Action<ArchiveMessage>(this.OnArchiveMessage));
        }

        public override void Update()
        {
            base.Update();
            if (this.download == null)
            {
                return;
            }
            if (!this.download.isDone)
            {
                return;
            }
            if (this.download.error == null)
            {
                byte[] data = EncryptedFiles.Decrypt(this.download.bytes);
                LiveAssetLoader.archive = ProtobufSerializer.Deserialize<LiveAssetArchive>(data);
                if (LiveAssetLoader.archive == null)
                {
                    Global.LogErrorMessage("failed to deserialize " + this.download.url, null);
                }
                else if (LiveAssetLoader.UsesPersistentCache())
                {
                    PersistentStorage storage = new PersistentStorage();
                    storage.WriteObject<LiveAssetArchive>(LiveAssetLoader.StorageKey, LiveAssetLoader.archive);
                }
                Global.LogCategoryMessage(LogCat.NETWORK, string.Concat(new object[]
				{
					"received latest liveasset archive from ",
					this.download.url,
					" size=",
					this.download.bytes.Length
				}), null);
                this.IsLoaded = true;
                // Reloads AppConfig only when it was already loaded and the game is not running in
                // the editor.
                if (AppConfig.IsLoaded() && !Application.isEditor)
                {
                    AppConfig.Load(true);
                }
                GameMessage.Broadcast(new LiveAssetLoader.LiveAssetsUpdatedMessage(), true);
                if (this.LoadFinished != null)
                {
                    this.LoadFinished(false);
                }
            }
            else
            {
                Global.LogCategoryMessage(LogCat.NETWORK, string.Format("failed to download liveasset archive '{0}', error='{1}'", this.download.url, this.download.error), null);
                if (this.LoadFinished != null)
                {
                    this.LoadFinished(true);
                }
            }
            // Clearing both fields means each queued callback fires once and lets the next
            // LoadArchive start a new request.
            this.LoadFinished = null;
            this.download = null;
        }

        /// <summary>
        /// Decrypts, then deserializes; a failure is logged and the bytes are dropped, and
        /// duplicate archives are not checked for.
        /// </summary>
        public void AddLiveAsset(byte[] bytes)
        {
            byte[] data = EncryptedFiles.Decrypt(bytes);
            LiveAssetArchive liveAssetArchive = ProtobufSerializer.Deserialize<LiveAssetArchive>(data);
            if (liveAssetArchive == null)
            {
                Global.LogErrorMessage("AddLiveAsset, failed to deserialize", null);
            }
            else
            {
                LiveAssetLoader.addedArchives.Add(liveAssetArchive);
            }
        }

        /// <summary>
        /// The callback is queued before the in-flight check, so a caller that joins a running
        /// download is told when it finishes; if the archive is already loaded, the callback is
        /// also invoked at once with false.
        /// </summary>
        public void LoadArchive(Action<bool> callback = null)
        {
            if (callback != null)
            {
                this.LoadFinished = (Action<bool>)Delegate.Combine(this.LoadFinished, callback);
            }
            if (this.download != null)
            {
                return;
            }
            if (this.IsLoaded)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }
            this.download = new WWW(UpdateManager.GetUpdateUrl() + "/liveassets.par.bin" + "?r=" + UpdateManager.GetCacheBreaker());
        }

        /// <summary>
        /// Example: with MainBundleVersion 3 and path "ui/x", it tries "3/ui/x", "2/ui/x",
        /// "1/ui/x", "0/ui/x", then "ui/x". In the editor the version is fixed at 1. It returns
        /// null when no archive has the asset.
        /// </summary>
        public static byte[] GetLiveAssetBytes(string path)
        {
            if (LiveAssetLoader.archive == null)
            {
                if (LiveAssetLoader.UsesPersistentCache())
                {
                    PersistentStorage storage = new PersistentStorage();
                    LiveAssetLoader.archive = storage.ReadObject<LiveAssetArchive>(LiveAssetLoader.StorageKey);
                }
                if (LiveAssetLoader.archive == null)
                {
                    LiveAssetLoader.archive = new LiveAssetArchive();
                }
            }
            int version = (!Application.isEditor) ? VersionInfo.ReadVersion().MainBundleVersion : 1;
            for (int i = version; i >= 0; i--)
            {
                byte[] array = LiveAssetLoader.FindAsset(string.Concat(new object[]
				{
					i,
					"/",
					path
				}));
                if (array != null)
                {
                    return array;
                }
            }
            return LiveAssetLoader.FindAsset(path);
        }

        /// <summary>
        /// Added archives win over the downloaded one; archive must be non-null here, which
        /// GetLiveAssetBytes ensures.
        /// </summary>
        private static byte[] FindAsset(string path)
        {
            using (List<LiveAssetArchive>.Enumerator enumerator = LiveAssetLoader.addedArchives.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    LiveAssetArchive liveAssetArchive = enumerator.Current;
                    byte[] array = liveAssetArchive.Find(path);
                    if (array != null)
                    {
                        return array;
                    }
                }
            }
            return LiveAssetLoader.archive.Find(path);
        }

        private void OnArchiveMessage(ArchiveMessage message)
        {
            this.LoadArchive(null);
        }

        public class LiveAssetsUpdatedMessage
        {
            public LiveAssetsUpdatedMessage()
            {
            }
        }
    }
}
