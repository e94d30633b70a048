/*
 * Form that shows one user's own ratings for a chosen period, with the period kept in the form
 * State. Initialize fills the period drop-down and starts OwnRatingSimpleContext's load for
 * State.UserId. A drop-down selection writes the new period into State and marks the form dirty,
 * and Refresh passes the period on, where an unchanged period is ignored.
 */
using AppViewModel = Assets.ViewModel.Base.AppViewModel;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Forms.Ratings
{
    public class OwnRatingContext : FormContext<OwnRatingContext.State>
    {
        public readonly RatingsDropDownContext RatingPeriodDropDownItems = new RatingsDropDownContext();
        public readonly OwnRatingSimpleContext RatingSimpleContext = new OwnRatingSimpleContext();

        protected override void Initialize(UserReadContext user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms_RaitingForm_myRatingTitle"));

            CheckEmptyState();

            RatingPeriodDropDownItems.Set(CurrentState.Period);
            RatingSimpleContext.Set(CurrentState.UserId, CurrentState.Period);
        }

        protected override void OnEnabled()
        {
            RatingPeriodDropDownItems.OnItemSelected += RatingPeriodChanged;
        }

        protected override void OnDisabled()
        {
            RatingPeriodDropDownItems.OnItemSelected -= RatingPeriodChanged;
        }

        protected override void Refresh(UserReadContext user)
        {
            CheckEmptyState();

            RatingSimpleContext.SetRatingsData(CurrentState.Period);
            RatingPeriodDropDownItems.SetPeriod(CurrentState.Period);
        }

        private void RatingPeriodChanged()
        {
            CurrentState.Period = RatingPeriodDropDownItems.SelectedPeriod;
            MarkAsDirty();
        }

        public class State
        {
            /// <summary>
            /// -1 until a caller sets the user whose ratings are shown.
            /// </summary>
            public long UserId = -1;
            public RatingPeriod Period = RatingPeriod.ThisWeek;
        }
    }
}
