/*
 * Asks for the current user's rating in the tournament whose prototype id is sent as a bare int.
 * OnOk leaves the result unstored.
 */
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
    public class GetUserInTournamentRatingCmd : GameCmd<int, RatingOutput>
    {
        public GetUserInTournamentRatingCmd(int prototypeId)
        {
            Init("Rating.GetUserInTournamentRating", prototypeId);
        }

        protected override void OnOk(RatingOutput result)
        {
        }
    }
}
