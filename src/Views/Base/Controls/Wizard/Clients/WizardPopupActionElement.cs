/*
 * Wizard step client that runs a scripted UI action when its step runs: at once if no Collider is
 * set, or on the next click once the Collider is enabled. Each action first invokes
 * ExternalCallback and reports the active step to WizardManager. It then reads the integer list at
 * Actions[ActiveStepIndex] and executes it as a command code followed by an argument against the
 * app's form and popup managers.
 */
using System;
using System.Collections.Generic;
using Assets.ViewModel.Base;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard.Clients
{
    public class WizardPopupActionElement : WizardStepClient
    {
        public CommandBinding ExternalCallback;
        /// <summary>
        /// Indexed by ActiveStepIndex, so it needs an entry for every step index this element
        /// serves.
        /// </summary>
        public List<ActionDescription> Actions;
        public Collider Collider;

        protected void OnClick()
        {
            DoAction();

            // Disabling the Collider after the action limits it to one click per run.
            if (Collider != null)
                Collider.enabled = false;
        }

        protected override void RunImplementation(Action callback)
        {
            if (Collider != null)
                Collider.enabled = true;
            else
                DoAction();
        }

        private void DoAction()
        {
            HandleExternalCallback();

            // Nothing runs when the list is empty, the step index is negative or the component is
            // inactive, but the external callback above has already fired by then.
            if (Actions.Count > 0 && ActiveStepIndex >= 0 && isActiveAndEnabled)
            {
                var listOfActions = Actions[ActiveStepIndex].Actions;

                if (listOfActions == null || listOfActions.Count == 0)
                    return;

                Do(listOfActions);
            }
        }

        protected virtual void HandleExternalCallback()
        {
            if (ExternalCallback != null)
            {
                ExternalCallback.InvokeCommand();
                WizardManager.Instance.MakeExplicitCall(WizardManager.Instance.ActiveWizardStepId);
            }
        }

        /// <summary>
        /// Values past index 1 are ignored, and codes other than 0 to 4 do nothing. Example: [2, 7]
        /// casts 7 to PopupType and opens that popup, while [2] stops because no argument follows.
        /// </summary>
        private static void Do(List<int> values)
        {
            var command = values[0];
            //  0 [FormType] - OpenForm
            //  1 - CloseForm
            //  2 [PopupType] - OpenPopup
            //  3 [PopupType] - ClosePopup
            //  4 - CloseAllPopups
            switch (command)
            {
                case 0:
                    {
                        FormType formType;
                        if (!TryGetFormType(values, 1, out formType))
                            return;

                        AppViewModel.Forms.Open(formType);
                        break;
                    }
                case 1:
                    {
                        AppViewModel.Forms.Close();
                        break;
                    }
                case 2:
                    {
                        PopupType formType;
                        if (!TryGetPopupType(values, 1, out formType))
                            return;

                        AppViewModel.Popups.Open(formType);
                        break;
                    }
                case 3:
                    {
                        PopupType formType;
                        if (!TryGetPopupType(values, 1, out formType))
                            return;

                        AppViewModel.Popups.Close(formType);
                        break;
                    }
                case 4:
                    {
                        AppViewModel.Popups.CloseAllPopups();
                        break;
                    }
            }
        }

        /// <summary>
        /// Fails when the index is past the end of the list or the cast value equals None, leaving
        /// formType as None.
        /// </summary>
        private static bool TryGetFormType(List<int> list, int index, out FormType formType)
        {
            formType = FormType.None;

            if (index >= list.Count)
                return false;

            formType = (FormType)list[index];
            if (formType == FormType.None)
                return false;

            return true;
        }

        private static bool TryGetPopupType(List<int> list, int index, out PopupType formType)
        {
            formType = PopupType.None;

            if (index >= list.Count)
                return false;

            formType = (PopupType)list[index];
            if (formType == PopupType.None)
                return false;

            return true;
        }

        /// <summary>
        /// Wraps the list so each step's actions can be edited in the inspector, since Unity cannot
        /// serialize a list of lists directly.
        /// </summary>
        [Serializable]
        public class ActionDescription
        {
            public List<int> Actions;
        }
    }
}
