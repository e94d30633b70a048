using System;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.ViewModel.Base.Common.Navigation
{
    /// <summary>
    /// Holds at most one wizard popup on the Wizard layer, created lazily and destroyed on scene
    /// unload or memory warning.
    /// </summary>
    public class WizardPopupManager
    {
        protected PopupManager.PopupState CurrentPopupInstance;
        private readonly LayerId _targetLayer;
        private readonly BoolProperty _popupOpened = new BoolProperty();

        public WizardPopupManager()
        {
            _targetLayer = LayerId.Wizard;
            AppViewModel.OnSceneUnloading += OnSceneUnloading;
            // A memory warning uses the same teardown as a scene unload.
            AppViewModel.OnMemoryWarning += OnSceneUnloading;
        }

        public ReadProperty<bool> PopupOpened { get { return _popupOpened; } }

        protected virtual string PrefabPath { get { return "Prefabs/Popups/"; } }

        private void OnSceneUnloading()
        {
            // Destroys the popup without calling Popup.Close, unlike CloseSync.
            DestroyPopup();
            _popupOpened.Set(false);
        }

        public void Open(WizardPopupParams state)
        {
            // Open and Close defer to the next frame; the Sync variants act at once.
            AppViewModel.CallOnNextFrame<WizardPopupParams>(OpenSync, state, "WizardPopup.Open");
        }

        public void Close()
        {
            AppViewModel.CallOnNextFrame(CloseSync, "WizardPopup.Close");
        }

        public void OpenSync(WizardPopupParams state)
        {
            // Create runs first, so without a main scene context the popup still exists and
            // PopupOpened is true, but Open is not called.
            if (Create() && AppViewModel.MainScene.Context != null)
            {
                CurrentPopupInstance.Popup.Open(state, CloseCallback);
            }
        }

        protected bool Create()
        {
            // Reuses an existing instance, so a second Open reopens the same popup.
            if (CurrentPopupInstance == null)
            {
                CurrentPopupInstance = Create(PopupType.WizardPopup);
            }
            if (CurrentPopupInstance == null)
            {
                return false;
            }

            _popupOpened.Set(true);
            return true;
        }

        public void CloseSync()
        {
            // The flag is cleared even when no popup exists.
            _popupOpened.Set(false);
            if (CurrentPopupInstance != null)
            {
                CurrentPopupInstance.Popup.Close();
                DestroyPopup();
            }
        }

        /// <summary>
        /// sync true closes now; false defers the close by one frame.
        /// </summary>
        protected void CloseCallback(PopupType type, bool sync)
        {
            if (sync)
            {
                CloseSync();
            }
            else
            {
                Close();
            }
        }

        private PopupManager.PopupState Create(PopupType type)
        {
            GameObject loadedPrefab = LoadPrefab(type);

            GameObject instance = AppViewModel.Layers.AddObject(_targetLayer, loadedPrefab, false);
            if (instance == null)
            {
                throw new InvalidOperationException("Cannot instantiate Popup " + type);
            }

            // The popup prefab must carry a component implementing IPopup on its root object.
            var popupComponent = (IPopup) instance.GetComponent(typeof(IPopup));
            if (popupComponent == null)
            {
                throw new InvalidOperationException("Cannot find IPopup component for " + type);
            }

            return new PopupManager.PopupState
                   {
                       Instance = instance,
                       Popup = popupComponent
                   };
        }

        private GameObject LoadPrefab(PopupType type)
        {
            GameObject loadedPrefab;

            string prefabPath = BuildPrefabPath(type);

            loadedPrefab = Resources.Load<GameObject>(prefabPath);
            if (loadedPrefab == null)
            {
                throw new InvalidOperationException(string.Format("Cannot load {0} prefab: {1}", type, prefabPath));
            }

            return loadedPrefab;
        }

        private string BuildPrefabPath(PopupType type)
        {
            // Underscores in the enum name become folders, e.g. a type named A_B loads
            // "Prefabs/Popups/A/B".
            return PrefabPath + type.ToString().Replace("_", "/");
        }

        public void DestroyPopup()
        {
            if (CurrentPopupInstance == null)
            {
                return;
            }
            UnityEngine.Object unityObject = CurrentPopupInstance.Instance;
            // Unity's bool operator is false for an object already destroyed elsewhere; then the
            // reference is only dropped.
            if (!unityObject)
            {
                CurrentPopupInstance = null;
                return;
            }
            UnityEngine.Object.Destroy(unityObject);
            CurrentPopupInstance = null;
        }
    }
}
