/*
 * Downloads Unity asset bundles listed in a settings manifest, caches them by version, and hands
 * out the game objects, textures and scenes they hold by asset name. Initialize builds a
 * name-to-item table from the manifest, and Load then queues the required bundles; once a loading
 * run ends with none of them failed, the optional ones follow. A single coroutine drains the queue
 * one bundle at a time. It picks already-cached bundles first and otherwise the highest priority,
 * retries failures in rounds, and holds a downloaded bundle back while any of its parent bundles
 * is still queued. Callers either get a loaded object at once or subscribe callbacks that fire
 * when its bundle finishes or fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Login.Bundles;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Bundles;
using UnityEngine;

using Object = UnityEngine.Object;

namespace Assets.Views.Base.Common.Bundles
{
    /// <summary>
    /// A MonoBehaviour because loading runs as coroutines on this component, so StopAllCoroutines
    /// in Uninitialize halts every download loop and progress updater it started.
    /// </summary>
    public class BundleManager : MonoBehaviour, IBundleManager
    {
        /// <summary>
        /// Number of retry rounds a failing bundle may reach before it is marked failed; with the
        /// round sizes computed by GetProcessingItemRound this allows six download attempts in
        /// total.
        /// </summary>
        private const int MaxLoadAttemptsRounds = 3;
        /// <summary>
        /// Used as a delay multiplier in seconds: before a bundle's next attempt the loop waits
        /// this value times the attempts already made, so 3, 6, 9 seconds and so on.
        /// </summary>
        private const int LoadingAttemptsBeforePostpone = 3;
        /// <summary>
        /// When set, no bundle is enqueued and the loading coroutine is not started, so required
        /// loading never begins and RequiredLoaded is not raised.
        /// </summary>
        public static bool DisableBundlesLoad = false;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Count of required bundles found in the manifest, used as the denominator of Progress; it
        /// is not decremented when a bundle fails.
        /// </summary>
        private int _totalObjects;

        /// <summary>
        /// Maps each asset name to its item across all bundles; keys are stored as written in the
        /// manifest, while name lookups lowercase the query, so an entry is reachable by name only
        /// if its manifest name is already lowercase. On duplicates the first bundle wins.
        /// </summary>
        private readonly Dictionary<string, BundleObjectItem> _bundleObjectItems = new Dictionary<string, BundleObjectItem>();

        /// <summary>
        /// Queue of bundles still to download. Retries are appended, next-round retries are
        /// inserted at index 0, and raising priority moves an entry to the end.
        /// </summary>
        private readonly List<BundleProcessingItem> _loadingBundles = new List<BundleProcessingItem>();

        /// <summary>
        /// Bundles that have left the queue for good: loaded, waiting for parents, or failed.
        /// Callers search it to learn a bundle's state.
        /// </summary>
        private readonly List<BundleProcessingItem> _loadedBundles = new List<BundleProcessingItem>();

        /// <summary>
        /// Downloaded bundles whose assets were not yet extracted, either because parents are still
        /// queued or because no object had active references when the download ended.
        /// </summary>
        private readonly Dictionary<BundleProcessingItem, AssetBundle> _cachedAssetBundles = new Dictionary<BundleProcessingItem, AssetBundle>();

        /// <summary>
        /// Bundles kept alive after extraction because other bundles list them as parents or they
        /// contain a scene; Uninitialize unloads them together with their objects.
        /// </summary>
        private readonly HashSet<AssetBundle> _assetBundlesForUnload = new HashSet<AssetBundle>();

        /// <summary>
        /// Group numbers that are never loaded; filled once per Initialize from the current
        /// settings.
        /// </summary>
        private List<int> _preloadDisabledGroups;

        private Manifest _manifest;

        private string _localePrefix;

        private bool _initialized;

        /// <summary>
        /// Guards StartBundleLoading so that at most one ProcessBundleLoading coroutine runs at a
        /// time.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Progress event re-dispatched each time Progress grows; held so ProgressUpdater can send
        /// the same instance again.
        /// </summary>
        private GlobalEventGameLoadingProgress _currentEvent;

        private WWW _currentWWW;

        /// <summary>
        /// Error copied out by ProgressUpdater before it disposes a failing WWW; the loop checks it
        /// together with the request's own error once the request returns.
        /// </summary>
        private string _errorForDisposedWWW;

        /// <summary>
        /// Processing items of the current required-bundle run. It stays non-null until a run ends
        /// with none of them failed, which lets BundlesLoadingFinished tell the required phase
        /// apart from optional loading.
        /// </summary>
        private List<BundleProcessingItem> _processingBundlesList;

        /// <summary>
        /// Raised once per Load when at least one required bundle is not cached at its version and
        /// so must be downloaded.
        /// </summary>
        public event Action<Exception> RequiredDownloadingStarted;

        /// <summary>
        /// Raised with null when the required bundles finished without failure, or with a
        /// WebException when any of them failed.
        /// </summary>
        public event Action<Exception> RequiredLoaded;

        public string CurrentLoadingBundle { get; private set; }

        public int CurrentProgress { get; private set; }

        /// <summary>
        /// Fraction of required loading done, from 0 to 1. It only grows and is updated only while
        /// RequiredLoaded has subscribers.
        /// </summary>
        public float Progress { get; private set; }

        /// <summary>
        /// The item the loading coroutine is working on. It has already been removed from the
        /// queue, so TryEnqueueBundleLoading checks it separately.
        /// </summary>
        public BundleProcessingItem Processing { get; private set; }

        /// <summary>
        /// Must be called on the main thread and only once until Uninitialize. The flag is set
        /// before the manifest check, so a missing manifest still leaves the manager initialized
        /// with nothing to load, and GetOrWait then reports that the manifest is not set.
        /// </summary>
        public void Initialize()
        {
            AppModel.MainThread.CheckCurrent();

            if (_initialized)
            {
                Log.Error("[BM]: Already initialized");
                return;
            }

            _initialized = true;

            _preloadDisabledGroups = new List<int>(GetDisableBundleGroups());

            _manifest = AppModel.Settings.Bundles.Manifest;
            if (_manifest == null)
            {
                Log.Warn("[BM]: Bundle Manifest: <none>");
                return;
            }

            // Objects left from an earlier initialization are unloaded here, since Uninitialize
            // does not clear the item table.
            RemoveBundleObjects();
            CreateBundlesCache();

            Log.InfoFormat("[BM]: Bundle Manifest: root '{0}', suffix '{1}'", _manifest.BundlesUrl, _manifest.UrlSuffix);

            if (_manifest.Bundles == null || _manifest.Bundles.Count <= 0)
            {
                Log.InfoFormat("[BM]: Bundles to load: <none>");
                return;
            }

            Log.InfoFormat(
                "[BM]: BundleManager: Total bundles = {0}, required bundles = {1}, optional bundles = {2}", 
                _manifest.Bundles.Count, 
                _manifest.RequiredBundles.Count, 
                _manifest.OptionalBundles.Count);
        }

        /// <summary>
        /// Stops the coroutines first so that no download loop resumes against cleared state. It
        /// then disposes the current request, drops all subscribers and unloads every held bundle
        /// with Unload(true), which also destroys the objects loaded from them.
        /// </summary>
        public void Uninitialize()
        {
            AppModel.MainThread.CheckCurrent();

            if (!_initialized)
                return;

            StopAllCoroutines();

            if (_currentWWW != null)
            {
                _currentWWW.Dispose();
                _currentWWW = null;
            }

            _preloadDisabledGroups = null;

            _manifest = null;

            _localePrefix = null;

            _initialized = false;

            _totalObjects = 0;

            _loading = false;

            _currentEvent = null;

            _errorForDisposedWWW = null;

            Processing = null;

            _processingBundlesList = null;

            CurrentLoadingBundle = null;

            CurrentProgress = 0;

            Progress = 0;

            RequiredDownloadingStarted = null;
            RequiredLoaded = null;

            _loadingBundles.Clear();

            _loadedBundles.Clear();

            foreach (AssetBundle b in _cachedAssetBundles.Values)
            {
                if (b)
                    b.Unload(true);
            }

            _cachedAssetBundles.Clear();

            foreach (AssetBundle b in _assetBundlesForUnload)
            {
                if (b)
                    b.Unload(true);
            }

            _assetBundlesForUnload.Clear();
        }

        /// <summary>
        /// Keeps only the language part of the culture name, so "fr-FR" gives "fr". A null culture
        /// clears the prefix, and localized bundles then resolve against no locale.
        /// </summary>
        public void SetLocale(System.Globalization.CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                _localePrefix = null;
                return;
            }

            var parts = cultureInfo.Name.Split('-');
            _localePrefix = parts.Length > 0 ? parts[0] : null;
        }

        /// <summary>
        /// Dispatches the progress event once at the start and replaces any queued bundles with the
        /// required set. Bundles already in _loadedBundles are not queued again.
        /// </summary>
        public void Load(GlobalEventGameLoadingProgress progressEvent)
        {
            StaticEvent.DispatchEnqueue(_currentEvent = progressEvent);

            _loadingBundles.Clear();

            StartLoadRequired();
        }

        /// <summary>
        /// Releases each item's loaded object before the table is emptied, so objects from a
        /// previous manifest do not stay attached to stale items.
        /// </summary>
        private void RemoveBundleObjects()
        {
            foreach (BundleObjectItem item in _bundleObjectItems.Values)
            {
                item.UnloadObject();
            }

            _bundleObjectItems.Clear();
        }

        /// <summary>
        /// Group 1 is excluded from loading when animation is disabled in settings; with any other
        /// setting the sequence is empty.
        /// </summary>
        private IEnumerable<int> GetDisableBundleGroups()
        {
            if (AppModel.Settings.AnimationEnabled == SettingState.Disabled)
                yield return 1;
        }

        /// <summary>
        /// Builds the name table from every asset of every bundle, skipping bundles without an
        /// asset list and logging duplicates.
        /// </summary>
        private void CreateBundlesCache()
        {
            _bundleObjectItems.Clear();

            if (_manifest.Bundles == null)
            {
                Log.Warn("[BM]: Failed to create BundlesCache! No bundles in manifest found!");
                return;
            }

            foreach (Bundle bundle in _manifest.Bundles)
            {
                if (bundle.Assets == null)
                {
                    continue;
                }

                foreach (Asset asset in bundle.Assets)
                {
                    if (_bundleObjectItems.ContainsKey(asset.Name))
                    {
                        Log.ErrorFormat(
                            "[BM]: Manifest already contains object with same name [BundleName: {0}, ObjectName: {1}, ObjectType: {2}]",
                            bundle.Name, asset.Name, asset.Type);
                        continue;
                    }

                    _bundleObjectItems.Add(asset.Name, BundleObjectItem.CreateBundleObjectItem(bundle, asset));
                }
            }
        }

        /// <summary>
        /// Invokes the handler only when it has subscribers, with a null exception meaning success.
        /// </summary>
        private void Dispatch(Action<Exception> e, Exception exception = null)
        {
            if (e != null)
                e(exception);
        }

        /// <summary>
        /// Check if we can load gameObject or scene or texture by object name.
        /// If returns true... we can call GetGameObject or GetLevel or GetTexture for this objName.
        /// If returns false... Bad luck bundle, Bad luck!
        /// </summary>
        /// <param name="objName"></param>
        /// <returns></returns>
        public bool CanGetBundleForScene(string objName)
        {
            return CanGetBundleForAsset(objName, Asset.Types.Scene);
        }

        /// <summary>
        /// Check if we can load gameObject or scene or texture by object name.
        /// If returns true... we can call GetGameObject or GetLevel or GetTexture for this objName.
        /// If returns false... Bad luck bundle, Bad luck!
        /// </summary>
        /// <param name="objName"></param>
        /// <returns></returns>
        public bool CanGetBundleForGameObject(string objName)
        {
            return CanGetBundleForAsset(objName, Asset.Types.GameObject);
        }

        /// <summary>
        /// Check if we can load gameObject or scene or texture by object name.
        /// If returns true... we can call GetGameObject or GetLevel or GetTexture for this objName.
        /// If returns false... Bad luck bundle, Bad luck!
        /// </summary>
        /// <param name="objName"></param>
        /// <returns></returns>
        public bool CanGetBundleForTexture2D(string objName)
        {
            return CanGetBundleForAsset(objName, Asset.Types.Texture);
        }

        /// <summary>
        /// Loads already loaded clone or waits until bundle loaded, patches and you can get obj
        /// </summary>
        /// <param name="objName"></param>
        /// <returns></returns>
        public GameObject GetGameObject(string objName)
        {
            return GetLoadedObject<GameObject>(objName, Asset.Types.GameObject);
        }

        /// <summary>
        /// Loads already loaded clone or it. get from queue and start loading if not, and return null. 
        /// After loading event.OnLoad will be raised!
        /// </summary>
        /// <param name="objName"></param>
        /// <param name="rise">True if this object is needed right now</param>
        /// <param name="onLoaded">Raises after load</param>
        /// <param name="onError">Will be raised if error occured while loading object</param>
        /// <returns></returns>
        public GameObject GetOrWaitGameObject(string objName, bool rise = false, Action<GameObject> onLoaded = null, Action<string> onError = null)
        {
            return GetOrWait<GameObject>(objName, Asset.Types.GameObject, rise, onLoaded, onError);
        }

        /// <summary>
        /// Loads level. If it is loaded already, raise onLoaded
        /// </summary>
        /// <param name="sceneName"></param>
        /// <param name="rise"></param>
        /// <param name="onLoaded"></param>
        /// <param name="onError"></param>
        public void GetOrWaitScene(string sceneName, bool rise = false, Action<GameObject> onLoaded = null, Action<string> onError = null)
        {
            var scene = GetBundleItem<GameObject>(sceneName, Asset.Types.Scene);
            if (scene != null && scene.IsLoaded && onLoaded != null)
            {
                onLoaded(null);
            }
            else
            {
                GetOrWait(sceneName, Asset.Types.Scene, rise, onLoaded, onError);
            }
        }

        /// <summary>
        /// Loads already loaded clone or waits until bundle loaded, patches and you can get texture
        /// </summary>
        /// <param name="objName"></param>
        /// <returns></returns>
        public Texture GetTexture(string objName)
        {
            return GetLoadedObject<Texture>(objName, Asset.Types.Texture);
        }

        /// <summary>
        /// Loads already loaded clone or it. get from queue and start loading if not, and return null. 
        /// After loading event.OnLoad will be raised!
        /// </summary>
        /// <param name="objName"></param>
        /// <param name="rise">True if this object is needed right now</param>
        /// <param name="onLoaded">Raises after load</param>
        /// <param name="onError">Will be raised if error occured while loading object</param>
        /// <returns></returns>
        public Texture GetOrWaitTexture(string objName, bool rise = false, Action<Texture> onLoaded = null, Action<string> onError = null)
        {
            return GetOrWait<Texture>(objName, Asset.Types.Texture, rise, onLoaded, onError);
        }

        /// <summary>
        /// Shared path for the GetOrWait methods. It returns the object when it is already
        /// extracted, otherwise null, and in that case the callbacks fire later: at once through
        /// onError if the bundle already failed, when the bundle finishes, or when a failure
        /// spreads from a parent.
        /// </summary>
        private T GetOrWait<T>(string objName, Asset.Types type, bool rise, Action<T> onLoaded, Action<string> onError) where T : Object
        {
            if (_manifest == null)
            {
                Log.ErrorFormat("[BM]: Object cannot be loaded because manifest has not been set yet.\nObject name: '{0}'", objName);
                return default(T);
            }

            var bundleItem = GetBundleItem<T>(objName, type);
            if (bundleItem == null)
            {
                Log.ErrorFormat("[BM]: Can't resolve bundle by object name.\nObject name: '{0}'", objName);
                return default(T);
            }

            // This may extract assets from a bundle that was downloaded earlier and held in the
            // cache, so a second request can succeed without another download.
            var loadedObject = GetLoadedObject(bundleItem);
            if (loadedObject)
                return loadedObject;

            var processingItem = _loadedBundles.Find(p => p.Bundle == bundleItem.Bundle);

            // A failed bundle gets no subscription: onError is called at once and nothing else is
            // tried.
            if (processingItem != null && processingItem.IsFailed())
            {
                Log.Warn("[BM]: Couldn't load object for " + objName);

                if (onError != null)
                    onError(objName);

                return default(T);
            }

            if (onLoaded != null)
                bundleItem.OnLoaded += onLoaded;

            if (onError != null)
                bundleItem.OnError += onError;

            // A bundle waiting for its parents is already downloaded and cached; the handlers just
            // attached are raised when ResolveDependecies or MarkAsError settles it, so it is not
            // enqueued again.
            if (processingItem != null && processingItem.IsWaitng()) return default(T);

            Bundle bundle = bundleItem.Bundle;

            // A localized bundle without a variant for the current locale prefix cannot be loaded,
            // so the caller's error handler runs at once. The handlers subscribed above remain
            // attached.
            if (bundle.IsLocalized)
            {
                if (!bundle.LocaleExists(_localePrefix))
                {
                    if (onError != null)
                        onError(objName);

                    return default(T);
                }
            }

            // Queues the bundle, or raises its priority if it is already queued, and records this
            // item as a reference so the bundle's assets are extracted as soon as it arrives.
            EnqueueBundleItem(bundleItem, rise);

            return default(T);
        }

        /// <summary>
        /// Method checks if we are able to retrieve an object by its name with the given type.
        /// It returns false after we're given Asset type without an object with this name or the type is different.
        /// It may return true even if there are several items with the same object name.
        /// </summary>
        /// <param name="objName"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool CanGetBundleForAsset(string objName, Asset.Types type)
        {
            // The lookup is case-insensitive on the query side only, and the type must match
            // exactly, so a texture name queried as a game object returns false.
            BundleObjectItem bundleItem;

            return
                _bundleObjectItems.TryGetValue(objName.ToLowerInvariant(), out bundleItem) &&
                bundleItem != null &&
                bundleItem.Type == type;
        }

        private T GetLoadedObject<T>(string objName, Asset.Types type) where T : Object
        {
            return GetLoadedObject(GetBundleItem<T>(objName, type));
        }

        /// <summary>
        /// Returns the extracted object, or tries to extract it now from a bundle held in the
        /// cache. It returns null while the bundle is unknown, queued, waiting on parents, or has
        /// no cached bundle.
        /// </summary>
        private T GetLoadedObject<T>(BundleObjectItem<T> item) where T : Object
        {
            if (item == null)
                return null;

            if (item.LoadedObject)
                return item.LoadedObject;

            var processingItem = _loadedBundles.Find(p => p.Bundle == item.Bundle);
            if (processingItem == null || processingItem.IsWaitng()) return null;

            AssetBundle assetBundle;
            if (!_cachedAssetBundles.TryGetValue(processingItem, out assetBundle) || !assetBundle)
                return null;

            int count;
            // ignoreReferences forces extraction even if no subscriber is attached, because this
            // caller wants the object right now. Process returns false only if parents are still
            // pending.
            if (!Process(processingItem, assetBundle, out count, true))
                return null;

            // Once extracted, the bundle moves from the cache to the unload set, so it is not
            // processed twice and is still released in Uninitialize.
            _cachedAssetBundles.Remove(processingItem);
            _assetBundlesForUnload.Add(assetBundle);

            return item.LoadedObject;
        }

        /// <summary>
        /// Returns null when the name is unknown, when the stored type differs, or when the item
        /// was not created for T.
        /// </summary>
        private BundleObjectItem<T> GetBundleItem<T>(string objName, Asset.Types type) where T : Object
        {
            BundleObjectItem item;
            if (!_bundleObjectItems.TryGetValue(objName.ToLowerInvariant(), out item))
                return null;

            if (item.Type != type)
                return null;

            return item as BundleObjectItem<T>;
        }

        public void UnsubscribeLoadingScene(string objName, Action<GameObject> onLoaded, Action<string> onError = null)
        {
            UnsubscribeLoading(objName, Asset.Types.Scene, onLoaded, onError);
        }

        public void UnsubscribeLoadingGameObject(string objName, Action<GameObject> onLoaded, Action<string> onError = null)
        {
            UnsubscribeLoading(objName, Asset.Types.GameObject, onLoaded, onError);
        }

        public void UnsubscribeLoadingTexture(string objName, Action<Texture> onLoaded, Action<string> onError = null)
        {
            UnsubscribeLoading(objName, Asset.Types.Texture, onLoaded, onError);
        }

        /// <summary>
        /// Removes handlers attached through GetOrWait; unknown names are ignored. Handlers must be
        /// the same delegate instances that were added.
        /// </summary>
        public void UnsubscribeLoading<T>(string objName, Asset.Types type, Action<T> onLoaded, Action<string> onError = null) where T : Object
        {
            var bundle = GetBundleItem<T>(objName, type);
            if (bundle == null)
                return;

            if (onLoaded != null)
                bundle.OnLoaded -= onLoaded;

            if (onError != null)
                bundle.OnError -= onError;
        }

        #region Bundle Load

        /// <summary>
        /// Starts the required phase: it creates a fresh run list, queues every required bundle,
        /// and records how many of the names exist in the manifest for the progress denominator.
        /// </summary>
        private void StartLoadRequired()
        {
            if (DisableBundlesLoad)
                return;

            if (_manifest == null || _manifest.Bundles == null) 
                return;

            _processingBundlesList = new List<BundleProcessingItem>();

            var loadedBundles = LoadBundles(_manifest.RequiredBundles, _processingBundlesList);

            _totalObjects = loadedBundles.Count;

            // Caching.IsVersionCached tells whether a download is needed; if any queued bundle is
            // missing from the cache, listeners learn that a network download is starting.
            if (_processingBundlesList.Any(b => !Caching.IsVersionCached(b.Url, b.FinalVersion)))
                Dispatch(RequiredDownloadingStarted);

            // Names in the required list that match no manifest bundle are only logged; they do
            // not count as failures and do not block RequiredLoaded.
            foreach (var name in GetMissingBundles(_manifest.RequiredBundles, loadedBundles))
                Log.ErrorFormat("[BM]: Bundle name '{0}' which is required to preload is not found in bundles list", name);
        }

        /// <summary>
        /// Runs after the required bundles succeed. It uses a throwaway run list, so optional
        /// failures never raise RequiredLoaded.
        /// </summary>
        private void StartLoadOptional()
        {
            if (!_initialized
                || _manifest == null
                || _manifest.OptionalBundles == null
                || _manifest.OptionalBundles.Count == 0)
                return;

            var loaded = LoadBundles(_manifest.OptionalBundles, new List<BundleProcessingItem>());

            foreach (var name in GetMissingBundles(_manifest.OptionalBundles, loaded))
                Log.ErrorFormat("[BM]: Bundle name '{0}' which is scheduled to preload is not found in bundles list", name);
        }

        /// <summary>
        /// Called at the end of every loading run, optional ones included. After the required phase
        /// succeeds the run list is null and later runs return at once; after a failure it stays
        /// set, so later runs raise the error again.
        /// </summary>
        private void BundlesLoadingFinished()
        {
            if (_processingBundlesList == null)
                return;

            if (_processingBundlesList.Any(b => b.IsFailed()))
            {
                Dispatch(RequiredLoaded, new WebException("Cannot load required bundles"));
                return;
            }

            _processingBundlesList = null;

            Dispatch(RequiredLoaded);

            StartLoadOptional();
        }

        /// <summary>
        /// Names from the list with no matching bundle, compared by exact name.
        /// </summary>
        private static IEnumerable<string> GetMissingBundles(
            IEnumerable<string> original, 
            IEnumerable<Bundle> processingItems)
        {
            return original.Except(processingItems.Select(b => b.Name));
        }

        /// <summary>
        /// Waits one frame before finishing, so RequiredLoaded is raised after Load has returned,
        /// even when nothing had to be queued.
        /// </summary>
        private IEnumerator FinishLoadingEmptyList()
        {
            yield return null;
            BundlesLoadingFinished();
        }

        /// <summary>
        /// Walks the names from last to first. Bundles already loaded or in a disabled group are
        /// not queued, but they are still counted as found. If nothing was queued, the run finishes
        /// on the next frame instead of starting the coroutine.
        /// </summary>
        private List<Bundle> LoadBundles(List<string> bundles, List<BundleProcessingItem> loading)
        {
            bool enqueued = false;
            var loadedBundles = new List<Bundle>();

            for (int i = bundles.Count - 1; i >= 0; i--)
            {
                string bundleName = bundles[i];

                Bundle bundle = _manifest.Bundles.Find(b => b.Name == bundleName);
                if (bundle == null) continue;

                BundleProcessingItem processing;
                if (TryEnqueueBundleLoading(bundle, false, out processing))
                {
                    enqueued = true;
                    loading.Add(processing);
                }

                loadedBundles.Add(bundle);
            }

            if (enqueued)
            {
                StartBundleLoading();
            }
            else
            {
                StartCoroutine(FinishLoadingEmptyList());
            }

            return loadedBundles;
        }

        /// <summary>
        /// On success the item becomes a reference of the processing entry, which is how Process
        /// later knows there is a consumer and extracts the assets immediately.
        /// </summary>
        private void EnqueueBundleItem(BundleObjectItem bundleItem, bool rise)
        {
            BundleProcessingItem processing;
            if (TryEnqueueBundleLoading(bundleItem.Bundle, rise, out processing))
            {
                processing.AddReference(bundleItem);
                StartBundleLoading();
            }
            else
            {
                Log.ErrorFormat("[BM]: Failed to enqueue bundle: {0}", bundleItem.Bundle.Name);
            }
        }

        /// <summary>
        /// True means the caller may attach to the returned entry: it is the current download,
        /// already queued, or newly queued. False covers loading disabled, a disabled group,
        /// already loaded or failed (processing is still set then), and a missing locale.
        /// </summary>
        private bool TryEnqueueBundleLoading(Bundle bundle, bool risePriority, out BundleProcessingItem processing)
        {
            processing = null;

            if (DisableBundlesLoad)
                return false;

            if (Processing != null && Processing.Bundle == bundle)
            {
                processing = Processing;
                return true;
            }
            if (_preloadDisabledGroups.Contains((int)bundle.Group))
            {
                return false;
            }

            processing = _loadedBundles.Find(i => i.Bundle == bundle);
            if (processing != null)
            {
                return false;
            }

            int loadingIndex = _loadingBundles.FindIndex(i => i.Bundle == bundle);
            if (loadingIndex != -1)
            {
                processing = _loadingBundles[loadingIndex];

                // When risePriority is set, moving the entry to the end of the queue raises its
                // precedence among equal-priority uncached bundles and among cached ones in
                // GetNextBundleToProcess.
                if (loadingIndex != _loadingBundles.Count - 1) // check if we're not processing it now
                {
                    if (risePriority)
                    {
                        _loadingBundles.RemoveAt(loadingIndex);
                        _loadingBundles.Add(processing);
                    }
                }

                return true;
            }

            if (bundle.IsLocalized && !bundle.LocaleExists(_localePrefix))
                return false;

            // The new entry is added before its parents, and each parent is enqueued with raised
            // priority, so the parents end up behind it at the end of the queue and are picked
            // first.
            processing = new BundleProcessingItem(_manifest, bundle, _localePrefix);
            _loadingBundles.Add(processing);

            if (bundle.ParentBundles != null && bundle.ParentBundles.Count > 0)
            {
                foreach (string depBName in bundle.ParentBundles)
                {
                    Bundle depBundle = _manifest.Bundles.Find(b => b.Name == depBName);
                    if (depBundle == null) continue;

                    BundleProcessingItem dependency;
                    TryEnqueueBundleLoading(depBundle, true, out dependency);
                }
            }

            return true;
        }

        private void StartBundleLoading()
        {
            if (DisableBundlesLoad)
                return;

            if (_loading)
                return;

            _loading = true;
            StartCoroutine(ProcessBundleLoading());
        }

        /// <summary>
        /// Runs until the queue is empty, one bundle per pass. Each pass waits after failed
        /// attempts, downloads through the versioned cache while a progress coroutine runs, then
        /// retries, extracts or caches the bundle and raises its callbacks. When the queue is empty
        /// it clears _loading and reports the run as finished.
        /// </summary>
        private IEnumerator ProcessBundleLoading()
        {
            while (_loadingBundles.Count > 0)
            {
                Stopwatch stopWatch = Stopwatch.StartNew();

                Processing = GetNextBundleToProcess();

                // Bundles from disabled groups are dropped without a download and the progress
                // denominator is reduced, so Progress can still reach 1.
                if (_preloadDisabledGroups.Contains((int)Processing.Bundle.Group))
                {
                    _totalObjects--;
                    continue;
                }

                CurrentLoadingBundle = Processing.Url;
                // Example: on the third attempt Attempts is 2, so the loop waits 3 * 2 = 6 seconds
                // before downloading again.
                if (Processing.Attempts > 0)
                    yield return new WaitForSeconds(LoadingAttemptsBeforePostpone * Processing.Attempts);

                _errorForDisposedWWW = null;
                // The version number selects the cache entry, so a bundle already cached at this
                // version loads without network traffic.
                _currentWWW = WWW.LoadFromCacheOrDownload(Processing.Url, Processing.FinalVersion);
                IEnumerator progressUpdater = ProgressUpdater(_currentWWW);

                StartCoroutine(progressUpdater);
                yield return _currentWWW;
                StopCoroutine(progressUpdater);

                string errorForDisposed = _errorForDisposedWWW;
                _errorForDisposedWWW = null;
                if (!string.IsNullOrEmpty(errorForDisposed) || !string.IsNullOrEmpty(_currentWWW.error))
                {
                    ProcessError(_currentWWW, errorForDisposed);
                }
                else
                {
                    // http://docs.unity3d.com/ScriptReference/AssetBundle.html

                    AssetBundle assetBundle = _currentWWW.assetBundle;

                    // Process returns false when the bundle was cached instead of extracted:
                    // parents are still queued or no object has active references yet.
                    int loadedObjectsCount;
                    bool bundleObjectsLoaded = Process(Processing, assetBundle, out loadedObjectsCount);

                    if (!bundleObjectsLoaded)
                    {
                        Log.InfoFormat(
                            "[BM]: Caching Bundle '{0}' (v{1}) was cancelled. Loading time {2} ms,  {3}", 
                            Processing.FinalName, 
                            Processing.FinalVersion,
                            stopWatch.ElapsedMilliseconds, 
                            Processing.Url);
                    }
                    else
                    {
                        Log.InfoFormat(
                            "[BM]: Bundle '{0}' (v{1}) loaded: {2} ms, {3} objects, {4}",
                            Processing.FinalName,
                            Processing.FinalVersion,
                            stopWatch.ElapsedMilliseconds,
                            loadedObjectsCount,
                            Processing.Url);
                    }

                    _loadingBundles.Remove(Processing);
                    _loadedBundles.Add(Processing);

                    // Finishing this bundle may release children that were waiting on it, so they
                    // are extracted and their callbacks raised here.
                    ResolveDependecies();
                }

                CurrentLoadingBundle = null;

                _currentWWW.Dispose();
                _currentWWW = null;

                // One frame passes before callbacks are raised; if Uninitialize ran during that
                // frame the loop ends without touching cleared state.
                yield return null;

                if (!_initialized)
                    yield break;


                // Processing is cleared before callbacks run, so a handler that requests another
                // object from this bundle finds it among loaded bundles rather than as the
                // download in progress.
                var processed = Processing;
                Processing = null;
                processed.TryRaiseReferencesCallbacks();
            }

            _loading = false;

            BundlesLoadingFinished();
        }

        /// <summary>
        /// Prefers the last queued bundle that is already cached at its version. If none is cached,
        /// it takes the highest Bundle.Priority; ties go to the later index because of the &lt;=
        /// test. The chosen entry is removed from the queue.
        /// </summary>
        private BundleProcessingItem GetNextBundleToProcess()
        {
            int previousUntouchedIndex = _loadingBundles.FindLastIndex(b => Caching.IsVersionCached(b.Url, b.FinalVersion));

            if (previousUntouchedIndex < 0)
            {
                previousUntouchedIndex = 0;

                for (int i = 0; i < _loadingBundles.Count; i++)
                {
                    BundleProcessingItem item = _loadingBundles[i];
                    if (_loadingBundles[previousUntouchedIndex].Bundle.Priority <= item.Bundle.Priority)
                        previousUntouchedIndex = i;
                }
            }

            BundleProcessingItem processing = _loadingBundles[previousUntouchedIndex];

            _loadingBundles.RemoveAt(previousUntouchedIndex);

            return processing;

        }

        /// <summary>
        /// Counts the attempt and picks one of three outcomes from the round arithmetic: retry soon
        /// at the end of the queue, move to index 0 for a later round, or mark as failed. Attempts
        /// 1 and 3 go to index 0, attempts 2, 4 and 5 retry, and attempt 6 fails.
        /// </summary>
        private void ProcessError(WWW www, string errorMessage = null)
        {
            Processing.Attempts++;

            string message = !String.IsNullOrEmpty(errorMessage) ? errorMessage : www.error;

            if (CanRetryProcessingItem(Processing))
            {
                Log.WarnFormat(
                    "[BM]: Bundle '{0}' (v{1}, {2}) failed to be loaded. Start attempt #{3}.\n{4}.", 
                    Processing.FinalName, 
                    Processing.FinalVersion, 
                    Processing.Url, 
                    Processing.Attempts + 1,
                    message);

                _loadingBundles.Add(Processing);
            }
            else if (CanAddToNextRoundProcessingItem(Processing))
            {
                Log.ErrorFormat(
                    "[BM]: Bundle '{0}' (v{1}, {2}) failed to be loaded. Set lowest priority.\n{3}",
                    Processing.FinalName,
                    Processing.FinalVersion,
                    Processing.Url,
                    message);

                _loadingBundles.Insert(0, Processing);
            }
            else
            {
                Log.WarnFormat(
                    "[BM]: Bundle '{0}' (v{1}, {2}) failed to be loaded with {3} attempts. Set flag to Failed. {4}",
                    Processing.FinalName,
                    Processing.FinalVersion,
                    Processing.Url,
                    Processing.Attempts,
                    message);

                MarkAsError(Processing);
            }
        }

        /// <summary>
        /// Spreads the failure one level down. Direct children that are waiting have their cached
        /// bundle unloaded, and queued children are moved to the loaded list. Each child is marked
        /// failed and has its callbacks raised. Parent names here match without regard to case.
        /// </summary>
        private void MarkAsError(BundleProcessingItem failedItem)
        {
            failedItem.SetFailed();

            _loadedBundles.Add(failedItem);

            foreach (BundleObjectItem item in _bundleObjectItems.Values.Where(i => i.Bundle == failedItem.Bundle))
            {
                item.IsError = true;
            }

            foreach (BundleProcessingItem currentWaiting in _loadedBundles.Where(p => p.IsWaitng()))
            {

                if (currentWaiting.Bundle.ParentBundles == null)
                    continue;

                if (!currentWaiting.Bundle.ParentBundles.Exists(
                    n=> String.Compare(failedItem.Bundle.Name, n, StringComparison.OrdinalIgnoreCase) == 0))
                    continue;

                foreach (BundleObjectItem item in _bundleObjectItems.Values.Where(item => item.Bundle == currentWaiting.Bundle))
                {
                    item.IsError = true;
                }

                AssetBundle assetBundle;
                if (_cachedAssetBundles.TryGetValue(currentWaiting, out assetBundle))
                {
                    _cachedAssetBundles.Remove(currentWaiting);
                    assetBundle.Unload(true);
                }

                currentWaiting.SetFailed();

                currentWaiting.TryRaiseReferencesCallbacks();
            }

            for (int i = _loadingBundles.Count - 1; i >= 0; i--)
            {
                BundleProcessingItem loading = _loadingBundles[i];

                if (loading.Bundle.ParentBundles == null)
                    continue;

                if (!loading.Bundle.ParentBundles.Exists(
                    n=> String.Compare(failedItem.Bundle.Name, n, StringComparison.OrdinalIgnoreCase) == 0))
                    continue;

                foreach (BundleObjectItem item in _bundleObjectItems.Values.Where(item => item.Bundle == loading.Bundle))
                {
                    item.IsError = true;
                }

                _loadingBundles.RemoveAt(i);
                _loadedBundles.Add(loading);

                loading.SetFailed();
                loading.TryRaiseReferencesCallbacks();
            }
        }

        /// <summary>
        /// Settles the state first: waiting if any parent is still queued, otherwise loaded. A
        /// waiting bundle, or one nobody references while references are not ignored, is stored in
        /// the cache and false is returned. Otherwise every non-scene asset known to the table is
        /// loaded and counted, and true is returned.
        /// </summary>
        private bool Process(
            BundleProcessingItem processing, 
            AssetBundle assetBundle, 
            out int count, 
            bool ignoreReferences = false)
        {
            count = 0;

            // Если таки еще не разрулила зависимости, просто сетим waiting, иначе loaded
            if (HasPendingDependencies(processing))
            {
                processing.SetWaitng();
            }
            else if (!processing.IsLoaded())
            {
                processing.SetLoaded();
            }

            if (processing.IsWaitng() || !ignoreReferences && !processing.GetHasActiveReferences())
            {
                // CACHE
                _cachedAssetBundles[processing] = assetBundle;
                return false;
            }

            // has asset with scene
            bool hasScene = false;
            foreach (Asset asset in processing.Bundle.Assets)
            {
                BundleObjectItem item;
                if (!_bundleObjectItems.TryGetValue(asset.Name, out item) || item == null) 
                    continue;

                count++;

                // Scene assets are counted but not loaded through LoadAsset; the bundle is only
                // kept alive so the scene can be opened from it.
                if (asset.Type == Asset.Types.Scene)
                {
                    hasScene = true;
                    continue;
                }

                Type type = asset.Type.ToType();
                Object loadedAsset = assetBundle.LoadAsset(asset.Name.ToLowerInvariant(), type);
                if (!loadedAsset)
                {
                    Log.ErrorFormat(
                        "[BM]: Failed to load asset '{0}' in bundle '{1}' (v{2}) for type '{3}'",
                        asset.Name,
                        processing.Bundle.Name,
                        processing.Bundle.Version,
                        type);

                    continue;
                }

                item.SetLoadedAsset(loadedAsset);
            }

            // Unload(false) frees the bundle data but keeps the extracted objects. That happens
            // only when no manifest bundle lists this one as a parent and it holds no scene;
            // otherwise the bundle stays loaded until Uninitialize.
            if (_manifest.Bundles.All(b => b.ParentBundles == null || b.ParentBundles.IndexOf(processing.Bundle.Name) < 0) && !hasScene)
            {
                assetBundle.Unload(false);
            }
            else
            {
                _assetBundlesForUnload.Add(assetBundle);
            }

            return true;
        }

        /// <summary>
        /// A parent counts as pending only while it sits in the queue, matched by exact name. The
        /// current download and loaded or failed parents do not count.
        /// </summary>
        private bool HasPendingDependencies(BundleProcessingItem processedItem)
        {
            List<string> dependencies = processedItem.Bundle.ParentBundles;
            if (dependencies == null || dependencies.Count == 0 || _loadingBundles.Count == 0)
                return false;

            return dependencies.Any(d => _loadingBundles.Find(lb => lb.Bundle.Name == d) != null);
        }

        /// <summary>
        /// Releases waiting bundles whose parents have all left the queue. Each is extracted from
        /// its cached bundle, and its callbacks are raised only if Process actually extracted, that
        /// is if some object holds a reference. Otherwise it stays in the cache for
        /// GetLoadedObject.
        /// </summary>
        private void ResolveDependecies()
        {
            var waitingList = _loadedBundles.Where(b => b.IsWaitng());
            foreach (BundleProcessingItem processing in waitingList)
            {
                if (HasPendingDependencies(processing))
                    continue;

                processing.SetLoaded();

                int count;
                if (Process(processing, _cachedAssetBundles[processing], out count))
                    processing.TryRaiseReferencesCallbacks();
            }
        }

        /// <summary>
        /// Polls the request once per frame. Example: with 4 required bundles, 2 of them in the
        /// loaded list and the request at 0.5, Progress becomes (2 + 0.5) / 4 = 0.625. On an error
        /// it stores the message, disposes the request and stops.
        /// </summary>
        private IEnumerator ProgressUpdater(WWW www)
        {
            while (!www.isDone)
            {
                CurrentProgress = (int)(www.progress * 100);

                string error = www.error;

                if (_totalObjects != 0)
                {
                    float progress = (_loadedBundles.Count + www.progress) / _totalObjects;

                    if (RequiredLoaded != null && progress > Progress)
                    {
                        Progress = progress;
                        StaticEvent.DispatchEnqueue(_currentEvent);
                    }
                }

                if (!string.IsNullOrEmpty(error))
                {
                    _errorForDisposedWWW = error;
                    www.Dispose();
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// True when one more attempt stays in the same round. For example, after the second
        /// attempt rounds 2 and 2 match, so the bundle is retried at once.
        /// </summary>
        private bool CanRetryProcessingItem(BundleProcessingItem item)
        {
            return GetProcessingItemRound(item.Attempts) == GetProcessingItemRound(item.Attempts + 1);
        }

        /// <summary>
        /// True while the current round is below MaxLoadAttemptsRounds, so after attempt 6 (round
        /// 3) the bundle is marked failed.
        /// </summary>
        private bool CanAddToNextRoundProcessingItem(BundleProcessingItem item)
        {
            return GetProcessingItemRound(item.Attempts) < MaxLoadAttemptsRounds;
        }

        /// <summary>
        /// Rounds grow by one attempt each: round 1 covers attempt 1, round 2 covers attempts 2 and
        /// 3, and round 3 covers attempts 4 to 6. Example: for 3, the loop subtracts 1 and then 2,
        /// reaching 0 with round 3, so it returns 2. Zero attempts give round 0.
        /// </summary>
        private int GetProcessingItemRound(int totalAttempts)
        {
            int round = 1;
            int n = round;

            while (totalAttempts > 0)
            {
                totalAttempts -= n;
                n = ++round;
            }

            return (round - 1);
        }

        #endregion Bundle Load
    }
}
