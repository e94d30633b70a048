/*
 * Builds the four own-rating rows (attack, defense, robbery, raids) for one user and period. Set
 * clears the rows and fetches the user's ratings; on success, LoadCurrentPeriodRatings reads them
 * from AppModel.Ratings for whichever period is current by then. SetRatingsData only switches the
 * period and, unless the fetch is still running, rebuilds the rows from stored data without a new
 * request.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Forms.Ratings
{
    public class OwnRatingSimpleContext : SimpleContext
    {
        private long _userId;
        private RatingPeriod _period = RatingPeriod.ThisWeek;
        /// <summary>
        /// True from the start to the end of the fetch in Set; period changes made in that time
        /// wait for the fetch's own rebuild.
        /// </summary>
        private bool _commandExecuting;

        public readonly Collection<RatingItemContext> OwnRatingItems = new Collection<RatingItemContext>();

        public OwnRatingSimpleContext Set(long userId, RatingPeriod period = RatingPeriod.ThisWeek)
        {
            _userId = userId;
            _period = period;

            OwnRatingItems.Set(null);

            new GetUserRatingsCmd(_userId)
                .IfStarting(cmd => _commandExecuting = true)
                .IfOk(cmd =>
                {
                    LoadCurrentPeriodRatings();
                })
                .IfFinished(cmd => _commandExecuting = false)
                .Execute();

            return this;
        }

        public void SetRatingsData(RatingPeriod period)
        {
            // The period is unchanged, so there is nothing to rebuild.
            if (_period == period) return;

            _period = period;

            // The pending fetch's success handler reads _period, so the new period is still
            // applied.
            if (_commandExecuting) return;

            LoadCurrentPeriodRatings();
        }

        private void LoadCurrentPeriodRatings()
        {
            List<RatingItemContext> items = new List<RatingItemContext>();

            // Null when no data is stored for this user and period; the list is then set to empty.
            UserRatings ratings = AppModel.Ratings[_userId, _period];

            if (ratings != null)
            {
                // Attacker
                var attackerRatingItem = new RatingItemContext();
                attackerRatingItem.Set(Localizer.Instance.Localize("controls-ratings-attackRatingDropDownItem"));
                attackerRatingItem.SetCorrectPointsValue(null, ratings.AttackerRating.Points, true);
                // Stored places are shifted by one for display, e.g. a stored 0 shows as place 1;
                // the same shifted value feeds SetPrize.
                attackerRatingItem.SetPlaceMode(ratings.AttackerRating.Place + 1, true);
                attackerRatingItem.SetRatingIcon(1);

                // A prize is shown only for period ratings with positive points, never for
                // all-time.
                if (_period != RatingPeriod.AllTime && ratings.AttackerRating.Points > 0)
                {
                    attackerRatingItem.SetPrize(ratings.AttackerRating.Place + 1);
                }

                items.Add(attackerRatingItem);


                // Defender
                var defenderRatingItem = new RatingItemContext();
                defenderRatingItem.Set(Localizer.Instance.Localize("controls-ratings-defenseRatingDropDownItem"));
                defenderRatingItem.SetCorrectPointsValue(null, ratings.DefenderRating.Points, true);
                defenderRatingItem.SetPlaceMode(ratings.DefenderRating.Place + 1, true);
                defenderRatingItem.SetRatingIcon(2);

                if (_period != RatingPeriod.AllTime && ratings.DefenderRating.Points > 0)
                {
                    defenderRatingItem.SetPrize(ratings.DefenderRating.Place + 1);
                }

                items.Add(defenderRatingItem);

                // Robber
                var robberRatingItem = new RatingItemContext();
                robberRatingItem.Set(Localizer.Instance.Localize("controls-ratings-robberyRatingDropDownItem"));
                robberRatingItem.SetCorrectPointsValue(null, ratings.RobberRating.Points, true);
                robberRatingItem.SetPlaceMode(ratings.RobberRating.Place + 1, true);
                robberRatingItem.SetRatingIcon(3);

                if (_period != RatingPeriod.AllTime && ratings.RobberRating.Points > 0)
                {
                    robberRatingItem.SetPrize(ratings.RobberRating.Place + 1);
                }

                items.Add(robberRatingItem);

                // Raider
                var raiderRatingItem = new RatingItemContext();
                raiderRatingItem.Set(Localizer.Instance.Localize("controls-ratings-raidsRatingDropDownItem"));
                raiderRatingItem.SetCorrectPointsValue(null, ratings.RaidsRating.Points, true);
                raiderRatingItem.SetPlaceMode(ratings.RaidsRating.Place + 1, true);
                raiderRatingItem.SetRatingIcon(5);

                if (_period != RatingPeriod.AllTime && ratings.RaidsRating.Points > 0)
                {
                    raiderRatingItem.SetPrize(ratings.RaidsRating.Place + 1);
                }

                items.Add(raiderRatingItem);
            }

            // Replaces all rows in one call, even when ratings was null.
            OwnRatingItems.Set(items);
        }
    }
}
