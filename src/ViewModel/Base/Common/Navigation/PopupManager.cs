/*
 * Opens and closes popups of each PopupType on one target layer. Instances are built from prefabs
 * loaded through Resources and tracked by type. Each open attaches an element to the layer and
 * each tracked close detaches one. Open, Close and TryCancel pass their Sync counterparts to
 * AppViewModel.CallOnNextFrame. While a modal popup is open, or between scene unload and load,
 * OpenSync queues requests; closing the modal or loading the scene replays them. Closed instances
 * are destroyed after each close while DisableCache is set, and on memory warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Assets.Model.Base;
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Navigation
{
    public class PopupManager
    {
        #region Enums

        /// <summary>
        /// Chooses which popups ClosePopups closes: every one, only opened ones, or only those not
        /// opened.
        /// </summary>
        private enum PopupCloseMode
        {
            All,
            Opened,
            Closed
        }
        #endregion
        #region Public Events

        /// <summary>
        /// Raised, when popup's state changed (Open/Close).
        /// </summary>
        public event Action<IPopupState> PopupChanged;

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PopupManager"/> class.
        /// </summary>
        /// <param name="targetLayer">The target layer to attach Popups.</param>
        public PopupManager(LayerId targetLayer)
        {
            _targetLayer = targetLayer;

            OpenedPopupType = null;

            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            AppViewModel.OnMemoryWarning += OnMemoryWarning;
            AppViewModel.OnSceneLoaded += OnSceneLoaded;
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the opened popup type.
        /// </summary>
        /// <value>
        /// The type of the opened popup.
        /// </value>
        public PopupType? OpenedPopupType { get; private set; }

        #endregion

        #region Public Methods and Operators

        public void CloseAllPopups()
        {
            ClosePopups(PopupCloseMode.All);
        }

        /// <summary>
        /// Opens the popup from synchronous context.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="state">The state.</param>
        /// <exception cref="System.InvalidOperationException">
        /// Cannot instantiate Popup  + type + <br />or<br />Cannot find
        /// IPopup component for  + type
        /// </exception>
        public void OpenSync(PopupType type, object state = null)
        {
            // While in modal mode, the request is queued with its state and OpenedPopupType is
            // left unchanged.
            if (_modalMode)
            {
                _modalQueue.Add(new PopupQueueState { Type = type, State = state });

                return;
            }

            OpenedPopupType = type;

            PopupState popupState;
            if (!_popups.TryGetValue((int)type, out popupState))
            {
                popupState = Create(type);
                _popups[(int)type] = popupState;
            }

            // Modal mode is set before Open runs, so any popup opened from inside Open is queued.
            if (popupState.Popup.IsModal)
            {
                _modalMode = true;
            }

            popupState.Popup.Open(state, CloseCallback);

            // Attaches once per call, so opening an already open type twice raises the layer's
            // count by two.
            AppViewModel.Layers.AttachElementToLayer(_targetLayer);

            RaisePopupChanged(popupState.Popup);
        }

        /// <summary>
        /// Closes the popup from synchronous context.
        /// </summary>
        /// <param name="type">The type.</param>
        public void CloseSync(PopupType type)
        {
            bool modalClosed = false;

            PopupState popupState;
            if (_popups.TryGetValue((int)type, out popupState))
            {
                popupState.Popup.Close();
                if (popupState.Popup.IsModal)
                {
                    modalClosed = true;
                }

                RaisePopupChanged(popupState.Popup);

                AppViewModel.Layers.DetachElementFromLayer(_targetLayer);
            }

            // A modal close replays the queue in order. With a queue of [modal A, B], A reopens
            // and re-enters modal mode, and B is queued again.
            if (_modalMode)
            {
                if (modalClosed)
                {
                    PurgeModalQueue();
                }
            }

            if (DisableCache)
            {
                DestroyClosedPopups();
            }

            // Reset last, after any queued popups have been reopened, and even when other popups
            // remain open.
            OpenedPopupType = null;
        }

        public void TryCancelSync(PopupType type)
        {
            PopupState popupState;
            if (_popups.TryGetValue((int)type, out popupState))
            {
                // Only cancels and reports; nothing is detached from the layer or destroyed here.
                popupState.Popup.TryCancel();
                RaisePopupChanged(popupState.Popup);
            }
        }

        #endregion


        #region Fields
        private const string PrefabPath = "Prefabs/Popups/";

        /// <summary>
        /// Static, so the setting applies to every PopupManager.
        /// </summary>
        public static bool DisableCache = true;

        /// <summary>
        /// Both dictionaries are keyed by the PopupType's integer value. Loaded prefabs stay cached
        /// after their instances are destroyed.
        /// </summary>
        private readonly Dictionary<int, PopupState> _popups = new Dictionary<int, PopupState>();
        private readonly Dictionary<int, GameObject> _prefabs = new Dictionary<int, GameObject>();

        private bool _modalMode;

        private readonly List<PopupQueueState> _modalQueue = new List<PopupQueueState>();

        private readonly LayerId _targetLayer;

        /// <summary>
        /// Reused list of types to remove, filled during enumeration and applied afterwards.
        /// </summary>
        private List<int> _typesCache;


        #endregion

        #region Public Classes

        public class PopupState
        {
            #region Fields

            public IPopup Popup;

            public GameObject Instance;

            #endregion
        }

        #endregion

        #region Private Classes

        private class PopupQueueState
        {
            #region Fields

            public PopupType Type;

            public object State;

            #endregion
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Passed to each popup's Open; sync chooses an immediate CloseSync over the scheduled
        /// Close.
        /// </summary>
        private void CloseCallback(PopupType type, bool sync)
        {
            if (sync)
            {
                CloseSync(type);
            }
            else
            {
                Close(type);
            }
        }

        private void PurgeModalQueue()
        {
            _modalMode = false;

            // Copied before clearing because OpenSync may add requests back to the queue while
            // this loop runs.
            var queuedStates = new List<PopupQueueState>(_modalQueue);
            _modalQueue.Clear();

            foreach (PopupQueueState state in queuedStates)
            {
                OpenSync(state.Type, state.State);
            }
        }

        #endregion

        #region Methods

        protected void RaisePopupChanged(IPopupState state)
        {
            if (PopupChanged != null)
            {
                PopupChanged(state);
            }
        }

        #endregion

        #region Public Methods and Operators

        public void Open(PopupType type, object state = null)
        {
            AppViewModel.CallOnNextFrame(OpenSync, type, state, "Popups.Open");
        }

        public void Close(PopupType type)
        {
            AppViewModel.CallOnNextFrame(CloseSync, type, "Popups.Close");
        }

        public void TryCancel(PopupType type)
        {
            AppViewModel.CallOnNextFrame(TryCancelSync, type, "Popups.TryCancel");
        }

        #endregion

        #region Methods

        private PopupState Create(PopupType type)
        {
            GameObject prefab = LoadPrefab(type);

            GameObject instance = AppViewModel.Layers.AddObject(_targetLayer, prefab);
            if (instance == null)
            {
                string msg = "Cannot instantiate Popup " + type;
                throw new InvalidOperationException(msg);
            }

            var popup = (IPopup)instance.GetComponent(typeof(IPopup));
            if (popup == null)
            {
                string msg = "Cannot find IPopup component for " + type;
                throw new InvalidOperationException(msg);
            }

            return new PopupState
            {
                Instance = instance,
                Popup = popup
            };
        }

        /// <summary>
        /// Checks the cache, then the Prefabs/_Popups folder, then Prefabs/Popups, and throws if
        /// both loads fail. Underscores in the type name become folders, so a type named A_B loads
        /// A/B under each folder.
        /// </summary>
        private GameObject LoadPrefab(PopupType type)
        {
            GameObject prefab;
            if (_prefabs.TryGetValue((int)type, out prefab))
            {
                return prefab;
            }

            prefab = Resources.Load<GameObject>(BuildNewPrefabPath(type));

            if (prefab != null)
            {
                _prefabs[(int)type] = prefab;
                return prefab;
            }

            string path = BuildPrefabPath(type);
            prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                string msg = string.Format("Cannot load {0} prefab: {1}", type, path);
                throw new InvalidOperationException(msg);
            }

            _prefabs[(int)type] = prefab;
            return prefab;
        }

        private static string BuildPrefabPath(PopupType type)
        {
            return PrefabPath + type.ToString().Replace("_", "/");
        }

        private static string BuildNewPrefabPath(PopupType type)
        {
            return "Prefabs/_Popups/" + type.ToString().Replace("_", "/");
        }


        /// <summary>
        /// Matching popups are closed, reported and destroyed. DestroyClosedPopups then removes the
        /// entries of popups that are no longer opened.
        /// </summary>
        private void ClosePopups(PopupCloseMode mode)
        {
            foreach (PopupState popupState in _popups.Values)
            {
                bool c = mode == PopupCloseMode.All ||
                         (mode == PopupCloseMode.Opened && popupState.Popup.IsOpened) ||
                         (mode == PopupCloseMode.Closed && !popupState.Popup.IsOpened);

                if (!c)
                {
                    continue;
                }

                popupState.Popup.Close();

                RaisePopupChanged(popupState.Popup);

                DestroyPopup(popupState);
            }

            // releasing cache
            DestroyClosedPopups();

            // Modal mode survives only while an opened modal popup remains; otherwise queued
            // requests are dropped.
            _modalMode = _popups.Values.Any(p => p.Popup.IsOpened && p.Popup.IsModal);

            if (!_modalMode)
            {
                _modalQueue.Clear();
            }

            OpenedPopupType = null;
        }

        /// <summary>
        /// Types are gathered first and removed afterwards, because removing from a Dictionary
        /// during foreach throws. The key comes from Popup.Type, which must match the dictionary
        /// key.
        /// </summary>
        private void DestroyClosedPopups()
        {
            if (_typesCache == null)
            {
                _typesCache = new List<int>();
            }
            else
            {
                _typesCache.Clear();
            }

            foreach (PopupState popupState in _popups.Values)
            {
                if (popupState.Popup.IsOpened)
                {
                    continue;
                }

                DestroyPopup(popupState);

                _typesCache.Add((int)popupState.Popup.Type);
            }

            foreach (int type in _typesCache)
            {
                _popups.Remove(type);
            }

            _typesCache.Clear();
        }

        private void DestroyPopup(PopupState pState)
        {
            UnityEngine.Object instance = pState.Instance;
            // Destroyed instances compare false, so a missing instance is skipped.
            if (!instance)
            {
                return;
            }

            UnityEngine.Object.Destroy(instance);
        }

        /// <summary>
        /// ClosePopups has already cleared the queue. Forcing modal mode afterwards queues opens
        /// made during the scene change until OnSceneLoaded replays them.
        /// </summary>
        private void OnSceneUnloading()
        {
            ClosePopups(PopupCloseMode.All);

            _modalMode = true;
        }

        private void OnSceneLoaded()
        {
            PurgeModalQueue();
        }

        /// <summary>
        /// Only popups that are not opened are destroyed; open ones are kept.
        /// </summary>
        private void OnMemoryWarning()
        {
            ClosePopups(PopupCloseMode.Closed);
        }
        #endregion

    }
}
