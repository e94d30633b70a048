/*
 * Requests the members' rating for one alliance in a tournament, using the server command
 * "Rating.GetAllianceUsersTournamentRating". The reply is stored in AppModel.Ratings as an
 * all-time rating.
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
    public class GetAlliancesUsersTournamentRatingCmd : GameCmd<GetAlliancesUsersTournamentRatingCmd.Input, RatingOutput>
    {
        /// <summary>
        /// The parameters run count, prototype id, alliance id, an order that differs from the
        /// other tournament rating commands, so watch positional arguments.
        /// </summary>
        public GetAlliancesUsersTournamentRatingCmd(int count, int prorotypeId, long allianceId)
        {
            const string cmd = "Rating.GetAllianceUsersTournamentRating";

            var inp = new Input
                {
                    PrototypeId = prorotypeId,
                    AllianceId = allianceId,
                    Count = count
                };

            Init(cmd, inp);
        }

        protected override void OnOk(RatingOutput result)
        {
            // Overwrites the AllTime rating slot that the other list commands in this namespace
            // also write.
            AppModel.Ratings.Update(RatingPeriod.AllTime, result);
        }

        public class Input
        {
            [Json("i")]
            public int PrototypeId;

            [Json("a")]
            public long AllianceId;

            [Json("c")]
            public int Count;
        }
    }
}
