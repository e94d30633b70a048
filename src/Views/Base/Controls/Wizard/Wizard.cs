/*
 * Runs a step-by-step sequence driven by events passed in from a WizardManager. A wizard starts
 * when an event satisfies StartCondition, moves between steps when the active step reports a jump,
 * and stops on finish or cancel. Running and CurrentActiveStep are the shared state that every
 * entry point reads or changes, and Stop clears both together. Steps are addressed either by list
 * position or by their own Id, and a unique step id combines the wizard Id with the step Id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Controls.Wizard
{
    public class Wizard : MonoBehaviour
    {
        /// <summary>
        /// Multiplier for unique step ids: wizard 3, step 7 gives 3*1000+7 = 3007, and ForceStepSet
        /// subtracts Id*1000 to get 7 back.
        /// </summary>
        public const int UniqueIdShift = 1000;

        public int Id;
        public bool Running { get; private set; }
        public WizardStep CurrentActiveStep { get; private set; }

        [SerializeField]
        public bool RemoveAfterStart = true;

        [SerializeField]
        public bool AffectedByUserSkip;

        [SerializeField]
        protected WizardCondition.Root StartCondition;
        [SerializeField]
        protected WizardCondition.Root FinishCondition; 
        [SerializeField]
        protected WizardCondition.Root CancelCondition;
        [SerializeField]
        protected List<WizardStep> Steps;
        [SerializeField]
        public int ConstrainedByLevel;

        /// <summary>
        /// Reads the active step's state, so it throws when no step is active.
        /// </summary>
        public bool IsResumePoint { get { return CurrentActiveStep.State.ResumePoint; } }

        /// <summary>
        /// Comparison for List.Sort that orders wizards by ascending Id.
        /// </summary>
        public static int SortMethod(Wizard w1, Wizard w2)
        {
            return w1.Id.CompareTo(w2.Id);
        }

        /// <summary>
        /// With activate false, Running becomes true but CurrentActiveStep stays null until
        /// Activate is called. Until then TryFinish returns false and TryCancel falls back to
        /// CancelCondition.
        /// </summary>
        internal bool TryStart(WizardManager.Event wizardEvent, bool activate = false)
        {
            if (Running || !wizardEvent.AppliesTo(StartCondition)) return false;
            if(Steps == null || Steps.Count == 0) return false;
            if (activate) Activate();
            Running = true;

            return true;
        }

        /// <summary>
        /// Takes the first list entry, whatever its step Id is.
        /// </summary>
        internal void Activate()
        {
            WizardStep step = Steps[0];
            step.Activate();
            CurrentActiveStep = step;
        }

        /// <summary>
        /// Steps is indexed by position here, not by step Id as in CheckSteps. Example: wizard 2
        /// with unique id 2005 gives Steps[5]. A step must already be active, because it is
        /// deactivated first.
        /// </summary>
        internal void ForceStepSet(int stepId, bool convertToSimpleId)
        {
            if(convertToSimpleId)
            {
                stepId -= UniqueIdShift*Id;
            }

            CurrentActiveStep.Deactivate();

            WizardStep step = Steps[stepId];
            step.Activate();
            CurrentActiveStep = step;
        }

        /// <summary>
        /// With checkIfStartPossible false the wizard starts unconditionally. It starts at a list
        /// position and does not look at Running first.
        /// </summary>
        internal void TryForceStart(WizardManager.Event wizardEvent, int stepId, bool checkIfStartPossible)
        {
            if (checkIfStartPossible && !wizardEvent.AppliesTo(StartCondition)) return;
            Running = true;
            WizardStep step = Steps[stepId];
            step.Activate();
            CurrentActiveStep = step;
        }

        internal bool IsFinishedByCondition(WizardManager.Event wizardEvent)
        {
            return wizardEvent.AppliesTo(FinishCondition);
        }

        /// <summary>
        /// Returns -1 when no step is active, so callers can tell that case apart from a real id.
        /// </summary>
        internal int GetActiveStepUniqueId()
        {
            if (CurrentActiveStep == null) return -1;
            return Id*UniqueIdShift + CurrentActiveStep.Id;
        }

        internal bool TryFinish(WizardManager.Event wizardEvent)
        {
            if (!Running) return false;
            // Finishing is decided by the active step. FinishCondition is only read by
            // IsFinishedByCondition.
            if (CurrentActiveStep == null || !CurrentActiveStep.TryFinish(wizardEvent)) return false;
            Stop();
            return true;
        }

        internal bool TryCancel(WizardManager.Event wizardEvent)
        {
            if (!Running) return false;
            if(CurrentActiveStep == null)
            {
                if (!wizardEvent.AppliesTo(CancelCondition)) return false; 
            } else if(!CurrentActiveStep.TryCancel(wizardEvent))
            {
                return false;
            }

            Stop();
            return true;
        }

        /// <summary>
        /// Stops without checking any condition. Returns false only when the wizard is not running.
        /// </summary>
        internal bool ForceCancel()
        {
            if (!Running) return false;
            Stop();
            return true;
        }

        internal bool CheckSteps(WizardManager.Event wizardEvent)
        {
            int nextStepId;
            if (Steps == null || Steps.Count == 0 || CurrentActiveStep == null || !CurrentActiveStep.TryJumpToNextStep(wizardEvent, out nextStepId)) return false;
            // A jump to the same Id keeps the step active without re-activating it.
            if (nextStepId == CurrentActiveStep.Id) return false;

            CurrentActiveStep.Deactivate();
            CurrentActiveStep = Steps.Find(ws => ws.Id == nextStepId);
            // If no step matches, the old step is already deactivated and CurrentActiveStep is
            // null while Running stays true.
            if(CurrentActiveStep == null)
            {
                Debug.LogError(string.Format("Couldn't find step ID = {0} for Wizard = {1}", nextStepId, Id));
                return false;
            }
            CurrentActiveStep.Activate();

            return true;
        }

        private void Stop()
        {
            if (CurrentActiveStep != null) CurrentActiveStep.Deactivate();
            CurrentActiveStep = null;
            Running = false;
        }
    }
}
