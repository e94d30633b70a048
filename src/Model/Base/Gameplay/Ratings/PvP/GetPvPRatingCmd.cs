/*
 * Requests the PvP rating for a league, limited to a count and optionally narrowed to one PvP
 * prototype. The reply is stored under the all-time period through the same path as the global
 * mission rating.
 */
using Json;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings.PvP
{
    public class GetPvPRatingCmd : GameCmd<GetPvPRatingCmd.Input, RatingOutput>
    {
        public GetPvPRatingCmd(int league, int count, int? prototypeId = null)
        {
            Init("Rating.GetPvPRating", new Input
            {
                PvPPrototypeId = prototypeId,
                Count = count,
                League = league
            });
        }

        protected override void OnOk(RatingOutput result)
        {
            AppModel.Ratings.Update(RatingPeriod.AllTime, result);
        }

        public class Input
        {
            [Json("i")] public int? PvPPrototypeId;
            [Json("l")] public int League;
            [Json("c")] public int Count;
        }
    }
}
