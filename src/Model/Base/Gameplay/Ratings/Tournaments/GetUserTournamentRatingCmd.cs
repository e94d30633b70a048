/*
 * Requests one league's user rating list for a tournament, limited to a count, through
 * "Rating.GetUsersTournamentRating". The reply is cached as the all-time rating in
 * AppModel.Ratings.
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
    public class GetUserTournamentRatingCmd : GameCmd<GetUserTournamentRatingCmd.Input, RatingOutput>
    {
        public GetUserTournamentRatingCmd(int league, int count, int prototypeId)
        {
            const string cmd = "Rating.GetUsersTournamentRating";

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
            // Shares the AllTime slot with the alliance list commands, so whichever reply comes
            // last wins.
            AppModel.Ratings.Update(RatingPeriod.AllTime, result);
        }

        /// <summary>
        /// Serialized as "i", "l", "c", the same layout as the alliance list request.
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
