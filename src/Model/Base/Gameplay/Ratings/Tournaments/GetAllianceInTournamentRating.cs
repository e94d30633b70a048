/*
 * Requests one alliance's rating within a tournament, sending the alliance id and tournament
 * prototype id to the server under the command name below. OnOk does nothing with the result, so
 * callers have to read it from the finished command.
 */
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
    public class GetAllianceInTournamentRating : GameCmd<GetAllianceInTournamentRating.Input, RatingOutput>
    {
        public GetAllianceInTournamentRating(long allianceId, int prototypeId)
        {
            const string cmd = "Rating.GetAllianceInTournamentRating";

            var inp = new Input
                {
                    AllianceId = allianceId,
                    PrototypeId = prototypeId
                };

            Init(cmd, inp);
        }

        protected override void OnOk(RatingOutput result)
        {
        }

        /// <summary>
        /// Sent as the request body, with the short JSON keys "i" and "a" as the wire names.
        /// </summary>
        public class Input
        {
            [Json("i")]
            public int PrototypeId;

            [Json("a")]
            public long AllianceId;
        }
    }
}
