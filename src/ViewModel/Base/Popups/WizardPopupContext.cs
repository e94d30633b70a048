/*
 * Popup that shows one wizard step from WizardPopupParams. Set copies each display flag from
 * CurrentState into a bindable property, then raises OnRefresh. The click, continue and close
 * handlers adjust those properties and call WizardManager to advance or skip. _callbackInited lets
 * OnClick fire the callbacks once per Set, except during the Outro step. ExternalCallback is a
 * one-shot hook.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.Wizard;

namespace Assets.ViewModel.Base.Popups
{
    public class WizardPopupContext : PopupContext<WizardPopupParams>
    {
        /// <summary>
        /// One-shot: OnClick invokes it and then clears it.
        /// </summary>
        private Action ExternalCallback;
        /// <summary>
        /// Reset on each Set and set after the first OnClick. It blocks further clicks until the
        /// next Set, unless the wizard is in Outro.
        /// </summary>
        private bool _callbackInited;

        #region Store field data
        public readonly WrapperProperty<bool> HideAll = new WrapperProperty<bool>(AppViewModel.Forms.Controller.Animating);
        /// <summary>
        /// Starts locked; Set replaces this with the state's value.
        /// </summary>
        public readonly BoolProperty LockUi = new BoolProperty(true);
        public readonly BoolProperty ShowClickableBlocker = new BoolProperty();
        public readonly BoolProperty ShowClickableBlocker2 = new BoolProperty();
        public readonly BoolProperty EnableSelectionArea = new BoolProperty();
        public readonly BoolProperty ShadeUi = new BoolProperty();
        public readonly BoolProperty ShowArrow = new BoolProperty();
        public readonly BoolProperty ShowNavigation = new BoolProperty();
        public readonly BoolProperty ShowAssistant = new BoolProperty();
        public readonly BoolProperty ShowFullShade = new BoolProperty();
        public readonly BoolProperty ShowSkipButton = new BoolProperty();
        public readonly BoolProperty ShowCloseButton = new BoolProperty();
        public readonly BoolProperty ShowNextButton = new BoolProperty();
        public readonly BoolProperty ShowNextButton2 = new BoolProperty();
        public readonly IntProperty ArrowIndex = new IntProperty();
        public readonly StringProperty Text = new StringProperty();
        #endregion


        /// <summary>
        /// Not raised when CurrentState is null, because Set closes the popup and returns first.
        /// </summary>
        public event Action OnRefresh; //вызывается после того, как прошло присвоение полей контекста

        /// <summary>
        /// Receives the state's Track and the active flag; raised only while a wizard is current.
        /// </summary>
        public event Action<string, bool> OnAssistentActiveChanged;

        protected override void Set()
        {
            _callbackInited = false;
            // A missing state closes the popup instead of showing an empty step.
            if (CurrentState == null)
            {
                OnClosePopup();
                return;
            }

            ShowAssistant.Set(CurrentState.ShowAssistant);
            LockUi.Set(CurrentState.LockUi);
            ShowClickableBlocker.Set(CurrentState.ShowClickableBlocker);
            ShowClickableBlocker2.Set(CurrentState.ShowClickableBlocker2);
            EnableSelectionArea.Set(CurrentState.EnableSelectionArea);
            ShadeUi.Set(CurrentState.ShadeUi);
            ShowFullShade.Set(CurrentState.ShowFullShade);
            ShowSkipButton.Set(CurrentState.ShowSkipButton);
            ShowNextButton.Set(CurrentState.ShowNextButton);
            ShowNextButton2.Set(CurrentState.ShowNextButton2);
            ShowCloseButton.Set(CurrentState.ShowCloseButton);
            // The arrow is shown exactly when NavArrowType has a value.
            ShowArrow.Set(CurrentState.NavArrowType != null);
            if (CurrentState.NeedPlaySound)
            {
                RiseAssistentActiveChanged(true);
            }
            // With no arrow type, ArrowIndex keeps its previous value.
            if (CurrentState.NavArrowType != null)
            {
                ArrowIndex.Set((int)CurrentState.NavArrowType.Value);
            }
            ShowNavigation.Set(CurrentState.ShowNavigation);
            Text.Set(CurrentState.Text);

            if (OnRefresh != null)
            {
                OnRefresh();
            }
        }

        /// <summary>
        /// Replaces any earlier callback that has not fired yet.
        /// </summary>
        public void SetExternalCallback(Action callback)
        {
            ExternalCallback = callback;
        }

        private void RiseAssistentActiveChanged(bool active)
        {
            if (OnAssistentActiveChanged != null && WizardManager.Wizards.Current != null)
                OnAssistentActiveChanged(CurrentState.Track, active);
        }

        /// <summary>
        /// Unlocks the UI and shows the clickable blocker; ShowSkipButton is not changed.
        /// </summary>
        public void SetSkipButtonVisibility()
        {
            LockUi.Set(false);
            ShowClickableBlocker.Set(true);
        }

        public void OnClick()
        {
            // Repeat clicks after the first are ignored, except in the Outro step.
            if (_callbackInited && WizardManager.Wizards.Current.Step != WizardStep.Outro)
                return;

            EnableSelectionArea.Set(false);
            if (WizardManager.Wizards.Current.Parameters.WizardCallback != null)
            {
                // Swaps the partial shade and navigation for a full shade before the wizard
                // callback runs.
                if (WizardManager.Wizards.Current.Parameters.ResetShadeAfterClick)
                {
                    ShadeUi.Set(false);
                    ShowNavigation.Set(false);
                    ShowFullShade.Set(true);
                }

                if (WizardManager.Wizards.Current.Parameters.ResetSelectionAreaAfterClick)
                {
                    ShowNavigation.Set(false);
                }

                WizardManager.Wizards.Current.Parameters.WizardCallback();
            }

            // Runs after the wizard callback and is cleared, so it fires at most once.
            if (ExternalCallback != null)
            {
                ExternalCallback();
                ExternalCallback = null;
            }
            _callbackInited = true;

        }
        /// <summary>
        /// Turns off the selection, navigation, blocker and assistant, and reports the assistant as
        /// inactive.
        /// </summary>
        public void OnHideAssistant()
        {
            EnableSelectionArea.Set(false);
            ShowNavigation.Set(false);
            ShowClickableBlocker.Set(false);
            ShowAssistant.Set(false);
            RiseAssistentActiveChanged(false);
        }

        public void OnClosePopup()
        {
            Close(true);
        }

        public void SkipVizard()
        {
            WizardManager.SkipWizard();
        }

        /// <summary>
        /// Clicking the blocker skips the whole wizard.
        /// </summary>
        public void OnBlockerClick()
        {
            SkipVizard();
        }

        /// <summary>
        /// Post-continue settings come from WizardManager and are applied before it advances to the
        /// next step.
        /// </summary>
        public void OnContinue()
        {
            ShowFullShade.Set(WizardManager.ShowFullShadeAfterContinue);
            ShowClickableBlocker.Set(WizardManager.EnableClickableBlockerAfterContinue);
            ShowAssistant.Set(WizardManager.ShowAssistanAfterContinue);
            RiseAssistentActiveChanged(false);
            LockUi.Set(WizardManager.UILockStatus);
            WizardManager.SetNextStepExternally();
        }

        public void OnContinue2()
        {
            ShowClickableBlocker.Set(false);
            WizardManager.SetNextStepExternally2();
        }

        /// <summary>
        /// The popup stays open while a wizard is still active, so the next step can reuse it.
        /// </summary>
        public void OnClose()
        {
            OnHideAssistant();
            ShowFullShade.Set(false);
            ShowClickableBlocker.Set(false);
            if (!WizardManager.Wizards.IsActive)
            {
                OnClosePopup();
            }

        }

        public enum ArrowType
        {
            Top,
            Right,
            Bottom,
            Left
        }
    }

    [Serializable]
    public class FormattedString
    {
        public string Value;
        public int Index;
    }
}
