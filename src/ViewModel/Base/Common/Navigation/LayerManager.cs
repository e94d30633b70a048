/*
 * Keeps one root GameObject per LayerId value, indexed by the enum's integer value and built
 * lazily on the main thread by InitIfNeeded. A layer is shown or hidden through an
 * ILayerStateHandler on its root when one exists, otherwise through SetActive. LayerState counts
 * the elements attached to the layer, and UpdateLayerState reports it active and enables its
 * camera only while that count is positive. Every report goes through RaiseChanged, which binds or
 * unbinds listeners on that layer before raising LayerEnableChanged. Scene unloading drops the
 * array without destroying roots, so the next call rebuilds it from the scene.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Views.NGUI.Extensions.Navigation;
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Navigation
{
    #region Public Classes

    public class LayerManager
    {
        #region Constructors and Destructors

        public LayerManager()
        {
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            InitView();
        }

        #endregion

        #region Public Events

        public event Action<LayerId, bool> LayerEnableChanged;

        #endregion

        #region Public Properties

        public static ILayerManagerView View { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Off the main thread this throws before any listener is touched. Bind or Unbind runs on
        /// every report for a listener's layer, even when nothing changed. Subscribing or
        /// unsubscribing from inside Bind or Unbind changes the HashSet during enumeration, which
        /// throws.
        /// </summary>
        public void ProcessLayerState(LayerId layerId, bool state)
        {
            if (!AppModel.MainThread.IsCurrent)
            {
                string msg = "Attempt of executing code from non-main thread!";

                throw new InvalidOperationException(msg);
            }

            foreach (ILayerStateListener listener in _listeners)
            {
                if (listener.IsOnLayer(layerId))
                {
                    if (state)
                    {
                        listener.Bind();
                    }
                    else
                    {
                        listener.Unbind();
                    }
                }
            }
        }

        /// <summary>
        /// The listener is added before InitIfNeeded, so it also hears reports raised while roots
        /// are first created. It is then bound once per active layer it belongs to; a listener on
        /// two active layers gets Bind twice.
        /// </summary>
        public void SubscribeOnLayersStateChange(ILayerStateListener listener)
        {
            _listeners.Add(listener);

            InitIfNeeded();

            for (int index = 0; index < _layerRoots.Length; index++)
            {
                var layer = (LayerId)index;

                if (listener.IsOnLayer(layer) && _layerRoots[index].IsActive)
                {
                    listener.Bind();
                }
            }
        }

        public void UnsubscribeOnLayersStateChange(ILayerStateListener listener)
        {
            listener.Unbind();

            _listeners.Remove(listener);
        }

        #endregion


        /// <summary>
        /// Show and Hide index the array by the enum value, so the values must run from 0 to count
        /// minus 1, as InitIfNeeded assumes.
        /// </summary>
        public void Show(LayerId layerId)
        {
            InitIfNeeded();

            ApplyStateToLayer(layerId, _layerRoots[(int)layerId], true);
        }

        public void Hide(LayerId layerId)
        {
            InitIfNeeded();

            ApplyStateToLayer(layerId, _layerRoots[(int)layerId], false);
        }

        /// <summary>
        /// Shows every lower layer, then zeroes the given layer's count and reports it inactive,
        /// leaving its object and handler untouched. For example, ShowLower on index 2 shows layers
        /// 0 and 1 and clears layer 2.
        /// </summary>
        public void ShowLower(LayerId layerId)
        {
            InitIfNeeded();
            for (int i = 0; i < (int)layerId; i++)
            {
                ApplyStateToLayer((LayerId)i, _layerRoots[i], true);
            }

            ClearLayer(layerId);
        }

        public void HideLower(LayerId layerId)
        {
            InitIfNeeded();
            for (int i = 0; i < (int)layerId; i++)
            {
                ApplyStateToLayer((LayerId)i, _layerRoots[i], false);
            }
        }

        public GameObject GetLayerRoot(LayerId layerId)
        {
            LayerState layerState = _layerRoots[(int)layerId];
            return layerState.Layer;
        }

        public T GetChildComponent<T>(LayerId layerId) where T : Component
        {
            GameObject root = GetLayerRoot(layerId);
            return root.GetChildComponent<T>();
        }

        public Component GetChildComponent(LayerId layerId, Type type)
        {
            GameObject root = GetLayerRoot(layerId);
            return root.GetChildComponent(type);
        }

        public Camera GetLayerCamera(LayerId layerId)
        {
            return GetChildComponent<Camera>(layerId);
        }

        /// <summary>
        /// isInstance is inverted for View.Add, matching the false that InitIfNeeded passes for a
        /// freshly created object; depth comes from ToDepth.
        /// </summary>
        public GameObject AddObject(LayerId layerId, GameObject gameObj, bool isInstance = false)
        {
            InitIfNeeded();

            LayerState layerState = _layerRoots[(int)layerId];
            return View.Add(layerState.Layer, gameObj, !isInstance, ToDepth(layerId));
        }

        /// <summary>
        /// Passing false keeps the layer objects and only forgets the array, so the next call
        /// rebuilds it.
        /// </summary>
        private void OnSceneUnloading()
        {
            Reset(false);
        }

        public Vector2 GetRootSize(LayerId id)
        {
            InitIfNeeded();

            GameObject layerRoot = GetLayerRoot(id);
            if (layerRoot == null)
            {
                Log.Error("Failed to get Root Size: Forms LayerRoot not found");
                return new Vector2();
            }

            return View.GetRootSize(layerRoot);
        }

        #region Private Classes

        private class LayerState
        {
            #region Properties

            public bool IsActive
            {
                get { return _activeElementsCount > 0; }
            }

            #endregion

            #region Public Methods and Operators

            public void IncrementActiveElements()
            {
                ++_activeElementsCount;
            }

            /// <summary>
            /// The count is not clamped, so extra detaches push it below zero and the layer stays
            /// inactive until enough attaches lift it above zero.
            /// </summary>
            public void DecrementActiveElements()
            {
                --_activeElementsCount;
            }

            public void DeactivateLayer()
            {
                _activeElementsCount = 0;
            }

            #endregion

            #region Fields

            #region Public Fields

            public GameObject Layer;

            public ILayerStateHandler Handler;
            public Camera Camera;

            #endregion

            #region Private Fields

            private int _activeElementsCount;

            #endregion

            #endregion
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Index 0 gives depth 100 and index 2 gives 300, so higher enum values draw at higher
        /// depth.
        /// </summary>
        private static int ToDepth(LayerId layerId)
        {
            return ((int)layerId + 1) * 100;
        }

        /// <summary>
        /// The thread and View checks run on every call, ahead of the early return. A missing
        /// MainRoot is logged and leaves the array null, so a later call tries again.
        /// </summary>
        private void InitIfNeeded()
        {
            if (!AppModel.MainThread.IsCurrent)
            {
                string msg = "Attempt of executing code from another thread!";
                throw new ThreadStateException(msg);
            }

            if (View == null)
            {
                string msg = "Failed to initialize LayerManager: View was not set!";
                throw new InvalidOperationException(msg);
            }

            if (_layerRoots != null)
            {
                return;
            }

            View.Init();

            if (View.MainRoot == null)
            {
                Log.Error("Cannot init LayerManagerView's layers roots: MainRoot nor found on scene.");
                return;
            }

            int layersCount = Enum.GetValues(typeof(LayerId)).Length;

            _layerRoots = new LayerState[layersCount];

            for (int index = 0; index < layersCount; index++)
            {
                var id = (LayerId)index;
                // A value named X looks for an object named LayerX. GameObject.Find returns only
                // active objects, so an inactive root is missed and a new one is created.
                string name = string.Format("Layer{0}", id);

                GameObject layer = GameObject.Find(name);
                if (layer == null)
                {
                    // The new GameObject converts to true as a bool, so listeners on that layer
                    // are bound as soon as it is created.
                    layer = View.Add(View.MainRoot, new GameObject(), false, ToDepth(id));
                    layer.name = name;

                    RaiseChanged(id, layer);
                }

                Camera cam = View.InitLayer(layer, id.ToString(), ToDepth(id));

                var handler = layer.GetComponent<ILayerStateHandler>();

                _layerRoots[index] = new LayerState { Layer = layer, Handler = handler, Camera = cam };
                // The count starts at one only when a handler already reports active; otherwise it
                // starts at zero.
                if (handler != null && handler.Active)
                {
                    _layerRoots[index].IncrementActiveElements();
                }
            }
        }

        private void Reset(bool destroy)
        {
            if (_layerRoots == null)
            {
                return;
            }

            if (destroy)
            {
                for (int index = 0; index < _layerRoots.Length; index++)
                {
                    LayerState layerState = _layerRoots[index];
                    ApplyStateToLayer((LayerId)index, layerState, false);
                    if (layerState.Layer)
                    {
                        UnityEngine.Object.Destroy(layerState.Layer);
                    }
                }
            }

            _layerRoots = null;
        }

        /// <summary>
        /// Destroyed roots are skipped. No report is raised when the current state, read from the
        /// handler or else from activeSelf, already matches.
        /// </summary>
        private void ApplyStateToLayer(LayerId id, LayerState layer, bool state)
        {
            if (!layer.Layer)
            {
                return;
            }

            bool currentState = layer.Handler == null ? layer.Layer.activeSelf : layer.Handler.Active;
            if (state == currentState)
            {
                return;
            }

            // With a handler, showing adds one element and hiding zeroes the count. The SetActive
            // path leaves the count alone, and neither path updates the camera.
            if (layer.Handler != null)
            {
                layer.Handler.ApplyLayerState(state);

                if (state)
                {
                    layer.IncrementActiveElements();
                }
                else
                {
                    layer.DeactivateLayer();
                }
            }
            else
            {
                layer.Layer.SetActive(state);
            }

            RaiseChanged(id, state);
        }

        private void RaiseChanged(LayerId id, bool state)
        {
            ProcessLayerState(id, state);

            if (LayerEnableChanged != null)
            {
                LayerEnableChanged(id, state);
            }
        }

        #endregion

        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LayerState[] _layerRoots;

        /// <summary>
        /// Subscribing the same listener twice stores it only once.
        /// </summary>
        private readonly HashSet<ILayerStateListener> _listeners = new HashSet<ILayerStateListener>();

        #endregion
        #region






        /// <summary>
        /// Returns quietly after a scene unload dropped the roots; AttachElementToLayer has no such
        /// check and needs the roots already built.
        /// </summary>
        public void DetachElementFromLayer(LayerId layerId)
        {
            if (_layerRoots == null)
            {
                return;
            }

            LayerState layer = _layerRoots[(int)layerId];
            layer.DecrementActiveElements();
            UpdateLayerState(layerId);
        }

        public void AttachElementToLayer(LayerId layerId)
        {
            LayerState layer = _layerRoots[(int)layerId];
            layer.IncrementActiveElements();
            UpdateLayerState(layerId);
        }

        private void ClearLayer(LayerId layerId)
        {
            LayerState layer = _layerRoots[(int)layerId];
            layer.DeactivateLayer();
            UpdateLayerState(layerId);
        }

        /// <summary>
        /// The state is reported even when unchanged. Attaching a second element to an active layer
        /// therefore binds its listeners again.
        /// </summary>
        private void UpdateLayerState(LayerId layerId)
        {
            LayerState layer = _layerRoots[(int)layerId];
            RaiseChanged(layerId, layer.IsActive);
            UpdateCameraState(layer);
        }

        private void UpdateCameraState(LayerState root)
        {
            if (root == null || root.Camera == null)
            {
                return;
            }

            root.Camera.enabled = root.IsActive;
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Runs in every constructor and replaces the shared static View.
        /// </summary>
        private void InitView()
        {
            View = new LayerManagerViewNGUI();
        }

        #endregion
    }

    #endregion
}
