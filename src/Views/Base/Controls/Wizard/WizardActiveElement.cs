/*
 * Marks a UI element as the target of an old-style wizard step. When the wizard UI manager reports
 * this element's Step as the latest one, it shows the optional Helper widget. Unless forms are
 * animating, it then waits one frame and opens a WizardPopup that points at this element and
 * carries the click callback. Handlers on the manager's active-element change and on the forms
 * animation flag are attached when the wizard initializes or the component is enabled, and removed
 * on disable. Opening the popup removes the step from the manager.
 */
using System;
using System.Collections;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Common.Binding.Commands;
using Assets.Views.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardActiveElement : MonoBehaviour
	{
		public UIWidget Helper;
		public UIWidget Widget;
		public ViewModel.Base.Controls.Wizard.WizardStep Step;
		public NguiOnClickBinding CommadBinding;
		public IUIClick UiClick;
		
		/// <summary>
		/// Click action handed to the popup. Only SetCallback sets it, and only from a non-null
		/// binding.
		/// </summary>
		private Action _callback;
		private WizardUImanager _currentWizardUi;

		public void DoChecking()
		{
			CheckActiveElementChangedState();
		}

		protected void Awake()
		{
			// Hooked in Awake so wizard initialization is noticed even before the first enable.
			// OnEnable removes and re-adds it so the handler is never attached twice.
			AppViewModel.Wizard.OnInitialized += OnWizardInitialized;
		}

		private void OnWizardInitialized()
		{
			Subscribe();
			CheckActiveElementChangedState();
		}

		private void Subscribe()
		{
			// Removes earlier handlers first so repeated calls never stack duplicate
			// subscriptions.
			Unsubscribe();

			_currentWizardUi = AppViewModel.Wizard.UImanager;
			if (_currentWizardUi != null) {
				_currentWizardUi.OnStepActiveElementChanged += CheckActiveElementChangedState;
			}
			// Animation changes are only watched when form animation is on. Unsubscribe removes
			// that handler either way, and removing a handler that was never added has no effect
			// in C#.
			if (ViewModel.Base.Common.Navigation.FormsController.EnableFormAnimation) {
				AppViewModel.Forms.Controller.Animating.OnChange += CheckActiveElementChangedState;
			}
		}

		private void Unsubscribe()
		{
			if (_currentWizardUi != null) {
				_currentWizardUi.OnStepActiveElementChanged -= CheckActiveElementChangedState;
				_currentWizardUi = null;
			}
			AppViewModel.Forms.Controller.Animating.OnChange -= CheckActiveElementChangedState;
		}

		protected void OnEnable()
		{
			AppViewModel.Wizard.OnInitialized -= OnWizardInitialized;
			AppViewModel.Wizard.OnInitialized += OnWizardInitialized;
			// Subscribes only when not already attached to a manager, so re-enabling does not
			// duplicate handlers.
			if (_currentWizardUi == null) {
				Subscribe();
			}
			CheckActiveElementChangedState();
		}

		protected void OnDisable()
		{
			Unsubscribe();
			AppViewModel.Wizard.OnInitialized -= OnWizardInitialized;
		}

		private void CheckActiveElementChangedState()
		{
			if (_currentWizardUi == null)
			{
				return;
			}

			bool result = _currentWizardUi.GetLastStep(Step);

			if (Helper != null) {
				Helper.gameObject.SetActive(result);
			}

			// The Helper's visibility follows the step alone, but the popup also waits until forms
			// stop animating. The Animating change handler repeats this check when animation ends.
			result &= ! AppViewModel.Forms.Controller.Animating.Value;

			if ( result )
			{
				StartCoroutine(EventHoldOn());
			}
		}

		public void SetCallback(NguiOnClickBinding command)
		{
			UiClick = command;
			if (UiClick != null)
			{
				_callback = UiClick.Click;
			}
		}

		// wait slightly for loading widget (most for sector side buttons)
		private IEnumerator EventHoldOn()
		{
			// Waits one frame before opening the popup.
			yield return null;

			if (_currentWizardUi != null) {
				SetWizardPopupState();
			}
		}

		public void SetWizardPopupState()
		{
			if (_currentWizardUi != null) {
				_currentWizardUi.RemoveLastStep(Step);
			}

			// CommadBinding is read again on each call. If it is null, the previously stored
			// _callback stays in place.
			SetCallback(CommadBinding);
			WizardPopup.TryOpen(new WizardActiveElementHelper {
				SelectionPosition = transform.position,
				SelectionAreaParent = Widget,
				Scale = 1f,
				ExternalCallback = _callback
				});
		}
	}
}
