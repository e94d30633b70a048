/*
 * Creates, opens, closes and destroys one wizard popup instance on the Wizard layer, and publishes
 * whether it is open through PopupOpened. Open and Close defer the work to the next frame through
 * CallOnNextFrame, while OpenSync and CloseSync act at once. OpenSync creates the popup from a
 * Resources prefab the first time and then opens it with CloseCallback, which sends the popup's
 * close request back to CloseSync or Close. Scene unloading and memory warnings both destroy the
 * instance and clear the opened flag.
 */
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System;
using ViewModelBase = Assets.ViewModel.Base.AppViewModel;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardPopupManager
	{
		/// <summary>
		/// Holds the live popup between calls; it is null when nothing is created, and DestroyPopup
		/// resets it to null.
		/// </summary>
		protected PopupManager.PopupState CurrentPopupInstance;

		private const LayerId TargetLayer = LayerId.Wizard;
		private readonly BoolProperty _popupOpened = new BoolProperty ();

		public ReadProperty<bool> PopupOpened {
			get { return _popupOpened; }
		}

		protected virtual string PrefabPath {
			get { return "Prefabs/Popups/"; }
		}

		public WizardPopupManager ()
		{
			ViewModelBase.OnSceneUnloading += OnSceneUnloading;
			ViewModelBase.OnMemoryWarning += OnSceneUnloading;
		}

		private void OnSceneUnloading()
		{
			DestroyPopup ();
			_popupOpened.Set (false);
		}

		public void Open (WizardStepUIState state)
		{
			ViewModelBase.CallOnNextFrame (OpenSync, state, "WizardPopup.Open");
		}

		public void Close ()
		{
			ViewModelBase.CallOnNextFrame (CloseSync, "WizardPopup.Close");
		}
			
		public void OpenSync (WizardStepUIState state)
		{
			var isCreated = Create ();
			if (isCreated && CurrentPopupInstance.Popup != null) {
				CurrentPopupInstance.Popup.Open (state, CloseCallback);
			}
		}	

		/// <summary>
		/// Reuses an existing instance instead of building a second one, and marks the popup opened
		/// each time it is called.
		/// </summary>
		protected bool Create ()
		{
			if (CurrentPopupInstance == null)
				CurrentPopupInstance = Create (Assets.ViewModel.Base.PopupType.WizardPopup);

			if (CurrentPopupInstance == null)
				return false;

			_popupOpened.Set (true);
			return true;
		}

		public void CloseSync ()
		{
			// The flag is cleared before the popup is closed, and it is cleared even when no
			// instance exists.
			_popupOpened.Set (false);

			if (CurrentPopupInstance != null) {
				CurrentPopupInstance.Popup.Close();
				DestroyPopup ();
			}
		}

		/// <summary>
		/// The popup reports through sync whether it needs an immediate close (CloseSync) or a
		/// close on the next frame (Close).
		/// </summary>
		protected void CloseCallback(Assets.ViewModel.Base.PopupType type, bool sync)
		{
			if (sync == true)
				CloseSync ();
			else
				Close ();
		}

		/// <summary>
		/// Loads the prefab, adds an instance to the Wizard layer, requires an IPopup component on
		/// it, then attaches the element to the layer. It throws InvalidOperationException when the
		/// instance or the component is missing.
		/// </summary>
		private PopupManager.PopupState Create (Assets.ViewModel.Base.PopupType type)
		{
			var prefab = LoadPrefab (type);
			var instance = ViewModelBase.Layers.AddObject (TargetLayer, prefab, false);
			if (instance == null)
				throw new InvalidOperationException ("Cannot instantiate Popup " + type);

			var popup = instance.GetComponent (typeof(IPopup)) as IPopup;
			if (popup == null)
				throw new InvalidOperationException ("Cannot find IPopup component for " + type);

			ViewModelBase.Layers.AttachElementToLayer (TargetLayer);

			var popupState = new PopupManager.PopupState
			{
				Instance = instance,
				Popup = popup
			};

			return popupState;
		}

		private GameObject LoadPrefab (Assets.ViewModel.Base.PopupType type)
		{
			string path = BuildPrefabPath(type);
			GameObject prefab = Resources.Load<GameObject> (path);

			if (prefab == null)
				throw new InvalidOperationException (String.Format ("Cannot load {0} prefab: {1}", type, path));

			return prefab;
		}

		/// <summary>
		/// Underscores in the enum name become folders, so a value named A_B resolves to
		/// "Prefabs/Popups/A/B", and WizardPopup resolves to "Prefabs/Popups/WizardPopup".
		/// </summary>
		private string BuildPrefabPath (Assets.ViewModel.Base.PopupType type)
		{
			return PrefabPath + type.ToString ().Replace ("_", "/");
		}

		public void DestroyPopup ()
		{
			if (CurrentPopupInstance == null)
				return;

			var instance = CurrentPopupInstance.Instance as UnityEngine.Object;
			// Unity's bool conversion treats a destroyed object as false, so an instance that was
			// already destroyed is only forgotten and is not detached from the layer.
			if (!instance) {
				CurrentPopupInstance = null;
				return;
			}

			UnityEngine.Object.Destroy (instance);
			// Balances the AttachElementToLayer call made in Create.
			ViewModelBase.Layers.DetachElementFromLayer (TargetLayer);
			CurrentPopupInstance = null;
		}
	}
}
