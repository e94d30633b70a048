/*
 * Base for rating requests keyed by period. Subclasses pass the period in, and OnOk files the
 * whole RatingOutput under it: tops, week times and notes.
 */
using Json;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public abstract class RatingCmd : GameCmd<RatingCmd.Input, RatingOutput>
    {
        protected readonly RatingPeriod Period;

        protected RatingCmd(RatingPeriod period)
        {
            Period = period;
        }

        protected override void OnOk(RatingOutput result)
        {
            AppModel.Ratings.Update(Period, result);
        }

        public class Input
        {
            [Json("p")] public RatingPeriod RatingPeriod;
            [Json("c")] public int Count;
        }
    }
}
