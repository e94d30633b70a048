/*
 * Forces the matching wizard step from a bound boolean on the quest view. Each value change
 * restarts a coroutine that waits a few frames for an active wizard and then checks the active
 * step. On steps other than Recommended, Reward and Initial, it subscribes once to step changes
 * and re-evaluates later through OnChange. On those steps it forces TutorialCompleted, closes the
 * popup, or forces Reward for true and Recommended for false, depending on the tutorial and
 * recommended-quest properties and the list's scroll position.
 */
using System.Collections;
using Assets.Views.Base.Common.Binding.Core;
using Assets.Views.Base.Common.Binding.UI;
using Assets.Views.Base.Common.Layouts.Virtual;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Views.Nords.Controls.Wizard2.Helpers
{
    public class QuestsWizardHelepr : NguiBooleanBinding
    {
        public BindingPath RecommendedQuestPath;
        public BindingPath TutorialState;
        public VirtualLayoutController VirtualController;

        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int TutorialCompleted;

        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int Recommended;

        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int Reward;

        [WizardEnumsHelpers.WizardStepIdAsInt]
        public int Initial;

        /// <summary>
        /// Number of checks for an active wizard before giving up; with 5, the coroutine yields
        /// four frames and quits at the fifth failed check.
        /// </summary>
        private const int WaitingLimit = 5;

        private Coroutine _coroutine;
        private bool _subscribed;

        private Property<bool> _propertyForRecommended;
        private Property<bool> _propertyForTutorial;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();

            RegisterPath(ref RecommendedQuestPath);
            RegisterPath(ref TutorialState);
        }

        protected override void Bind()
        {
            base.Bind();

            _propertyForRecommended = this.FindProperty<bool>(RecommendedQuestPath);
            _propertyForTutorial = this.FindProperty<bool>(TutorialState);
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();
            OnChange();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            // Only one wait runs at a time, so a newer value replaces a pending one.
            if (_coroutine != null)
                StopCoroutine(_coroutine);

            _coroutine = StartCoroutine(WaitForWizard(newValue));
        }

        private IEnumerator WaitForWizard(bool value)
        {
            int count = 0;
            while (!SingletonBehavior<WizardManager2>.Instance.HasActiveWizard)
            {
                count++;
                if (count >= WaitingLimit)
                    yield break;

                yield return null;
            }

            MakeCall(value);
        }

        private void MakeCall(bool value)
        {
            // Once the tutorial-completed step is active, this helper does nothing.
            if (SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId == TutorialCompleted)
                return;

            if (SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId != Recommended &&
                SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId != Reward &&
                SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepId != Initial)
            {
                // _subscribed keeps the handler from being added twice when several values arrive
                // before the step changes.
                if (_subscribed == false)
                {
                    SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepsChanged += Subscribe;
                    _subscribed = true;
                }

                return;
            }

            // A true tutorial property with a false value goes straight to TutorialCompleted,
            // ahead of the recommended check.
            if (_propertyForTutorial != null && _propertyForTutorial.Value && value == false)
            {
                SingletonBehavior<WizardManager2>.Instance.MakeForceStepCall(TutorialCompleted, true);
                return;
            }

            if (value == false && _propertyForRecommended != null && _propertyForRecommended.Value == false)
            {
                SingletonBehavior<WizardManager2>.Instance.Popup.CloseSync();
                return;
            }

            // For true, a list whose first visible index is past 1 gets no forced step; e.g.
            // IndexStart 2 returns here, while 0 or 1 forces Reward.
            if (value && VirtualController.Layout.IndexStart > 1)
                return;

            // Example: a false value with the recommended property true reaches here and forces
            // Recommended.
            SingletonBehavior<WizardManager2>.Instance.MakeForceStepCall(value ? Reward : Recommended, true);
        }

        private void Subscribe()
        {
            SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepsChanged -= Subscribe;
            // The handler removes itself and clears the flag, so a later mismatch can subscribe
            // again.
            _subscribed = false;
            OnChange();
        }

        protected override void OnDestroyed()
        {
            if(SingletonBehavior<WizardManager2>.Instance != null)
                SingletonBehavior<WizardManager2>.Instance.ActiveWizardStepsChanged -= Subscribe;
        }
    }
}
