/*
 * Turns a server reply that holds four rating categories, each with points and place for three
 * periods, into a snapshot for one chosen period. FromOutput picks the period and hands off to one
 * of three copy methods. Each copy method builds a fresh UserRatings and fills all four category
 * entities from the fields of that period.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings
{
    /// <summary>
    /// Each category field needs to be non-null before it reaches FromOutput, because the copy
    /// methods read it with no null checks.
    /// </summary>
    public class UserRatingsOutput
    {
        [Json("a")]
        public UserRating AttackerRating;
        [Json("d")]
        public UserRating DefenderRating;
        [Json("r")]
        public UserRating RobberRating;
        [Json("b")]
        public UserRating RaidsRating;
    }

    /// <summary>
    /// Points are long and places are int. The JSON key "a" here is LastWeekPlace, not a category
    /// as in UserRatingsOutput.
    /// </summary>
    public class UserRating
    {
        [Json("o")]
        public long LastWeekPoints;
        [Json("a")]
        public int LastWeekPlace;

        [Json("n")]
        public long AllTimePoints;
        [Json("e")]
        public int AllTimePlace;

        [Json("p")]
        public long ThisWeekPoints;
        [Json("l")]
        public int ThisWeekPlace;
    }

    public class UserRatingEntity
    {
        public long Points { get; set; }

        public int Place { get; set; }
    }

    public class UserRatings
    {
        /// <summary>
        /// The constructor is private, so FromOutput is the only way to build this. Every entity
        /// starts at zero, and the snapshot's time is stamped from the server clock.
        /// </summary>
        private UserRatings()
        {
            AttackerRating = new UserRatingEntity();
            DefenderRating = new UserRatingEntity();
            RobberRating = new UserRatingEntity();
            RaidsRating = new UserRatingEntity();
            LastUpdateTime = AppModel.ServerTime.UtcNow;
        }

        public UserRatingEntity AttackerRating { get; private set; }
        public UserRatingEntity DefenderRating { get; private set; }
        public UserRatingEntity RobberRating { get; private set;}
        public UserRatingEntity RaidsRating { get; private set; }

        /// <summary>
        /// Set once when the snapshot is built and never changed afterwards, since the setter is
        /// private.
        /// </summary>
        public DateTime? LastUpdateTime { get; private set; }

        /// <summary>
        /// Example: ThisWeek leads to FromOutputThisTime, which copies ThisWeekPlace and
        /// ThisWeekPoints into all four entities. Any enum value not listed, including a cast
        /// integer, throws ArgumentException.
        /// </summary>
        public static UserRatings FromOutput(RatingPeriod period, UserRatingsOutput commandResult)
        {
            switch (period)
            {
                case RatingPeriod.LastWeek:
                    return FromOutputLastTime(commandResult);
                case RatingPeriod.ThisWeek:
                    return FromOutputThisTime(commandResult);
                case RatingPeriod.AllTime:
                    return FromOutputAllTime(commandResult);
                default:
                    throw new ArgumentException("unknown rating period", "period");
            }
        }

        /// <summary>
        /// Copies the AllTime fields for attacker, defender, robber and raids. The other periods
        /// are dropped.
        /// </summary>
        private static UserRatings FromOutputAllTime(UserRatingsOutput result)
        {
            var ratings = new UserRatings();
            ratings.AttackerRating.Place = result.AttackerRating.AllTimePlace;
            ratings.AttackerRating.Points = result.AttackerRating.AllTimePoints;

            ratings.DefenderRating.Place = result.DefenderRating.AllTimePlace;
            ratings.DefenderRating.Points = result.DefenderRating.AllTimePoints;

            ratings.RobberRating.Place = result.RobberRating.AllTimePlace;
            ratings.RobberRating.Points = result.RobberRating.AllTimePoints;

            ratings.RaidsRating.Place = result.RaidsRating.AllTimePlace;
            ratings.RaidsRating.Points = result.RaidsRating.AllTimePoints;

            return ratings;
        }

        /// <summary>
        /// Same as the all-time copy, but it reads the ThisWeek fields.
        /// </summary>
        private static UserRatings FromOutputThisTime(UserRatingsOutput result)
        {
            var ratings = new UserRatings();
            ratings.AttackerRating.Place = result.AttackerRating.ThisWeekPlace;
            ratings.AttackerRating.Points = result.AttackerRating.ThisWeekPoints;

            ratings.DefenderRating.Place = result.DefenderRating.ThisWeekPlace;
            ratings.DefenderRating.Points = result.DefenderRating.ThisWeekPoints;

            ratings.RobberRating.Place = result.RobberRating.ThisWeekPlace;
            ratings.RobberRating.Points = result.RobberRating.ThisWeekPoints;

            ratings.RaidsRating.Place = result.RaidsRating.ThisWeekPlace;
            ratings.RaidsRating.Points = result.RaidsRating.ThisWeekPoints;

            return ratings;
        }

        /// <summary>
        /// Reads the LastWeek fields, otherwise the same as the other two copy methods.
        /// </summary>
        private static UserRatings FromOutputLastTime(UserRatingsOutput result)
        {
            var ratings = new UserRatings();
            ratings.AttackerRating.Place = result.AttackerRating.LastWeekPlace;
            ratings.AttackerRating.Points = result.AttackerRating.LastWeekPoints;

            ratings.DefenderRating.Place = result.DefenderRating.LastWeekPlace;
            ratings.DefenderRating.Points = result.DefenderRating.LastWeekPoints;

            ratings.RobberRating.Place = result.RobberRating.LastWeekPlace;
            ratings.RobberRating.Points = result.RobberRating.LastWeekPoints;

            ratings.RaidsRating.Place = result.RaidsRating.LastWeekPlace;
            ratings.RaidsRating.Points = result.RaidsRating.LastWeekPoints;

            return ratings;
        }
    }
}
