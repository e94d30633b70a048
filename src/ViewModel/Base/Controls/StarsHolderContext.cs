/*
 * Builds a row of five star contexts and keeps them in step with an integer rating. Set creates
 * stars numbered 1 to 5, connects their clicks only when selection is allowed, and applies the
 * initial rating. A click selects the stars up to the clicked one and writes their count to
 * Rating. The Rating change handler then reselects the stars and updates IsCorrectRating.
 */
namespace Assets.ViewModel.Base.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;

    public class StarsHolderContext : SimpleContext, ISettableContext<StarsHolderContext.State>
    {
        public class State
        {
            public int Rating;

            public bool IsCanSelectRating;
        }

        public const int RateStarsQuantity = 5;

        public readonly Collection<RateStarContext> RateStars = new Collection<RateStarContext>();

        public readonly IntProperty Rating = new IntProperty();

        public BoolProperty IsCorrectRating = new BoolProperty();

        private bool _isCanSelectRating;

        public void Set(State value)
        {
            _isCanSelectRating = value.IsCanSelectRating;


            var stars = new List<RateStarContext>();
            for (int i = 0; i < RateStarsQuantity; i++)
            {
                var star = new RateStarContext();
                star.Set(i + 1);
                if (_isCanSelectRating)
                {
                    star.OnSelectionChanged += this.RateChanged;
                }
                stars.Add(star);
            }

            RateStars.Set(stars);
            Rating.OnChange += this.RateChanged;
            Rating.Set(value.Rating);
            this.SelectStars(value.Rating);
        }

        private void RateChanged()
        {
            this.SelectStars(this.Rating.Value);
            this.UpdateRatingState();
        }

        /// <summary>
        /// Clicking the star equal to the current rating does nothing, so a rating cannot be
        /// cleared that way. Otherwise stars 1 through index are selected and their count becomes
        /// the rating; for example, clicking star 3 at rating 5 sets Rating to 3.
        /// </summary>
        private void RateChanged(int index)
        {
            if (this.Rating.Value == index) return;
            this.SelectStars(index);
            this.Rating.Set(this.RateStars.Count(i => i.Selected));
        }

        private void UpdateRatingState()
        {
            // Only ratings from 1 through 5 are valid; 0, negatives or anything above 5 clear the
            // flag.
            this.IsCorrectRating.Set(Rating.Value > 0 && !(Rating.Value > RateStarsQuantity));
        }

        private void SelectStars(int value)
        {
            for (int i = 0; i < RateStarsQuantity; i++)
            {
                RateStars[i].OnSelect(i + 1 <= value);
            }
        }
    }
}
