/*
 * Maps rating periods to fixed drop-down positions and wraps a drop-down so that it can only be
 * filled and selected by period. OrderedPeriods and OrderedPeriodStrings are parallel arrays: a
 * period's position in the first is its drop-down index and also the position of its label key in
 * the second.
 */
using System;
using Assets.Dependencies.Utility;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.ViewModel.Base.Controls.DropDown;

namespace Assets.ViewModel.Base.Forms.Ratings
{
    public static class RatingsPeriodExtension
    {
        public static readonly RatingPeriod[] OrderedPeriods = new[] //To ensure right order
        {
            RatingPeriod.ThisWeek,
            RatingPeriod.LastWeek,
            RatingPeriod.AllTime,
        };

        public static readonly string[] OrderedPeriodStrings = new[] //The same order as enums
        {
            "controls-ratings-thisWeekPeriod",
            "controls-ratings-lastWeekPeriod",
            "controls-ratings-allTimePeriod"
        };

        /// <summary>
        /// Linear search; any period missing from OrderedPeriods throws InvalidOperationException.
        /// </summary>
        public static int ToDropDownIndex(this RatingPeriod period)
        {
            for (var i = 0; i < OrderedPeriods.Length; i++)
            {
                if (OrderedPeriods[i] == period)
                {
                    return i;
                }    
            }

            throw new InvalidOperationException("Wrong order of periods");
        }
    }

    public class RatingsDropDownContext : DropDownContext
    {
        public RatingsDropDownContext()
        {
        }

        /// <summary>
        /// The getter maps Index back through OrderedPeriods, so index 1 gives LastWeek.
        /// </summary>
        public RatingPeriod SelectedPeriod { get { return RatingsPeriodExtension.OrderedPeriods[Index]; } set { Index = value.ToDropDownIndex(); } }

        /// <summary>
        /// The base class's string-list fill and index entry points are blocked, so items and
        /// selection come only from the period list.
        /// </summary>
        public override void Set(SmartIEnumerable<string> dropDownItems, int index = 0, bool useLocalization = true)
        {
            throw new NotSupportedException("Use overload");
        }

        public override void SetIndex(int index)
        {
            throw new NotSupportedException("Use SetPeriod");
        }

        /// <summary>
        /// Fills the three period keys and selects the given period, which defaults to ThisWeek at
        /// index 0.
        /// </summary>
        public void Set(RatingPeriod selected = RatingPeriod.ThisWeek, bool useLocalization = true)
        {
            base.Set(RatingsPeriodExtension.OrderedPeriodStrings, selected.ToDropDownIndex(), useLocalization);
        }

        public void SetPeriod(RatingPeriod period)
        {
            base.SetIndex(period.ToDropDownIndex());
        }

        public string GetStringByPeriod(RatingPeriod period)
        {
            return GetStringByIndex(period.ToDropDownIndex());
        }
    }
}
