/*
 * Runs the ratings form with a personal tab and an alliances tab, switched by TabIndex, whose
 * values match ViewMode. Refresh records the open-ratings quest completion, shows the own-alliance
 * button when the user has an alliance, and syncs TabIndex with the saved ViewMode.
 * TabIndexOnChange then disables the old tab, loads the new one and enables it. Only the current
 * tab is enabled or disabled along with the form.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Ratings
{
    public class RatingsContext : FormContext<RatingsContext.State>
    {
        public class State
        {
            public ViewMode ViewMode;
        }

        public enum ViewMode { Default, AllincesRatings }

        public readonly BoolProperty 
            ShowMyAllianceButton = new BoolProperty(),            
            ShowOwnDetailedRating = new BoolProperty();

        public readonly IntProperty TabIndex = new IntProperty();
        public readonly StringProperty ClanSearchText = new StringProperty();
        public readonly PersonalRatingContext PersonalRatings = new PersonalRatingContext();
        public readonly AlliancesDataContext AlliancesData = new AlliancesDataContext();

        IContext _currentTab;

        public RatingsContext()
        {
        }

        #region OVERRIDES: Set --> Enable --> OnEnabled --> Disable --> OnDisabled

        /// <summary>
        /// Only the active tab follows the form's enable state; the other tab stays disabled.
        /// </summary>
        protected override void EnableChildren()
        {
            if (_currentTab != null)
                _currentTab.Enable();
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
                _currentTab.Disable();
        }

        #endregion

        protected override void OnEnabled()
        {
            TitleText.SetLocalizedValue("forms_RaitingForm_ratingTitle");
            TabIndex.OnChange += TabIndexOnChange;            
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnChange;
        }

        protected override void Refresh(UserReadContext user)
        {
            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenRatings);

            ShowMyAllianceButton.Set(user.Alliance.HasAlliance);

            CheckEmptyState();

            int state = (int)CurrentState.ViewMode;

            // A differing value reaches TabIndexOnChange through the OnChange subscription. An
            // equal value calls it directly, so the tab still reloads on every refresh.
            if (state != TabIndex)
            {
                TabIndex.Set(state);
            }
            else
            {
                TabIndexOnChange();
            }
        }

        void TabIndexOnChange()
        {
            // Saved back so that the next Refresh reopens the same tab.
            CurrentState.ViewMode = (ViewMode)TabIndex.Value;

            // The old tab is disabled before it is replaced, which removes its event
            // subscriptions.
            if (_currentTab != null)
                _currentTab.Disable();

            // For a TabIndex outside the two modes, the previous tab is kept and enabled again
            // below.
            switch (CurrentState.ViewMode)
            {
                case ViewMode.Default:
                    _currentTab = PersonalRatings;
                    // Set and the first load run before Enable, so the first page request goes out
                    // before scroll changes are subscribed.
                    PersonalRatings.Set();
                    PersonalRatings.LoadRatings();
                    break;
                case ViewMode.AllincesRatings:
                    _currentTab = AlliancesData;
                    AlliancesData.LoadRatings(false);
                    break;
            }

            if (_currentTab != null)
                _currentTab.Enable();
        }
    }
}
