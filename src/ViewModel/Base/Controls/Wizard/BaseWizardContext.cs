using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Controls.Wizard
{
    /// <summary>
    /// Base wizard context; every virtual hook is empty here, so subclasses override only what they
    /// need.
    /// </summary>
    public class BaseWizardContext : RefreshableContext
    {
        public WizardPopupParams Parameters;
        public UserRef<QuestState> RefState;

        public event Action OnFinished;

        public int ScrollIndex;

        public int TypeId;
        public int ItemIndex;
        public FormType? ExpectedForm;

        public FormType LastOpenedForm;
        public FormType LastClosedForm;

        public WizardStep Step;

        public WizardStep LastSetStep;

        public WizardStep PrevStep;

        public virtual void SetQuestState(UserReadContext user, UserRef<QuestState> state)
        {

        }

        public virtual void ResetWizard()
        {
            
        }

        public virtual void RefreshWizard()
        {

        }

        public virtual void SetWizardStep(WizardStep step)
        {
        }

        public virtual void SetWizardInitialStep()
        {
        }

        public virtual void SetWizardInitialStep(object state)
        {
        }

        /// <summary>
        /// Opens its own read context; use the overload taking a user when one is already open.
        /// </summary>
        protected QuestState GetQuestState(UserRef<QuestState> stateRef)
        {
            QuestState state;

            using (UserReadContext user = AppModel.ReadUser())
            {
                state = stateRef.Get(user);
            }

            return state;
        }

        protected QuestState GetQuestState(UserReadContext user)
        {
            // Reads RefState, not a passed-in reference.
            return RefState.Get(user);
        }

        protected virtual void RefreshByFormsState(IFormState state)
        { }

        protected virtual void RefreshByGlobalMapState(bool mode)
        { }

        protected virtual void RefreshBySectorState(bool mode)
        { }

        protected override void OnEnabled()
        {
            // Requires MainScene.Context to be non-null; OnDisabled checks for null, this does
            // not.
            AppViewModel.MainScene.Context.SectorActive.OnChange += OnSectorActiveChanged;

            AppViewModel.Forms.FormsChainOpened.OnChange += OnFormChainChanged;
            AppViewModel.Forms.OnFormStateChanged += RefreshByFormsState;
        }

        protected override void OnDisabled()
        {
            if (AppViewModel.MainScene.Context != null)
            {
                AppViewModel.MainScene.Context.SectorActive.OnChange -= OnSectorActiveChanged;
            }

            AppViewModel.Forms.FormsChainOpened.OnChange -= OnFormChainChanged;
            AppViewModel.Forms.OnFormStateChanged -= RefreshByFormsState;
        }

        private void OnSectorActiveChanged()
        {
            // Passes true while the sector is not active.
            RefreshByGlobalMapState(!AppViewModel.MainScene.Context.SectorActive.Value);
        }

        private void OnFormChainChanged()
        {
            // Passes true while no form chain is open.
            RefreshBySectorState(!AppViewModel.Forms.FormsChainOpened.Value);
        }

        protected void RaiseOnFinished()
        {
            // With no subscribers nothing is called.
            if (OnFinished != null)
            {
                OnFinished();
            }
        }
    }
}
