/*
 * Requests the alliance rating list of one tournament league, limited to a given count. It caches
 * the reply in AppModel.Ratings under the all-time period.
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
    public class GetAlliancesTournamentRatingCmd : GameCmd<GetAlliancesTournamentRatingCmd.Input, RatingOutput>
    {
        public GetAlliancesTournamentRatingCmd(int league, int count, int prototypeId)
        {
            const string cmd = "Rating.GetAlliancesTournamentRating";

            var inp = new Input
                {
                    PrototypeId = prototypeId,
                    League = league,
                    Count = count
                };

            Init(cmd, inp);
        }

        protected override void OnOk(RatingOutput result)
        {
            // Every reply lands in the AllTime slot whatever the tournament, so it replaces any
            // all-time rating stored there before.
            AppModel.Ratings.Update(RatingPeriod.AllTime, result);
        }

        /// <summary>
        /// Serialized under the keys "i", "l" and "c". All three values come straight from the
        /// constructor with no range checks.
        /// </summary>
        public class Input
        {
            [Json("i")]
            public int PrototypeId;

            [Json("l")]
            public int League;

            [Json("c")]
            public int Count;
        }
    }
}
