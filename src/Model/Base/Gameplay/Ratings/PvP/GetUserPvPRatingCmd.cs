/*
 * Fetches the current user's PvP position and points and hands them to the rating store, which
 * records them with the server time. OnStarting returns true while that record is younger than
 * UserRatingUpdateTimeout.
 */
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Json;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings.PvP
{
    public class GetUserPvPRatingCmd : GameCmd<GetUserPvPRatingCmd.Output>
    {
        public GetUserPvPRatingCmd()
        {
            Init("Rating.GetUserPvPRating");
        }

        protected override bool OnStarting()
        {
            // With no record yet, the method returns false; this check also keeps the nullable
            // subtraction below from producing a null difference.
            if (AppModel.Ratings.LastPvpUpdate == null)
                return false;
            
            var currentDateTime = AppModel.ServerTime.UtcNow;
            var dateTime = AppModel.Ratings.LastPvpUpdate;
            var timeDifference = currentDateTime - dateTime;
            
            if (timeDifference > AppModel.Ratings.UserRatingUpdateTimeout)
                return false;

            return true;
        }

        protected override void OnOk(Output result)
        {
            if (result == null) return;
            AppModel.Ratings.UpdatePvp(result.Pos, result.Points);
        }

        public class Output
        {
            [Json("p")] public int Pos;
            [Json("i")] public long Points;
            [Json("b")] public UserPrize Prize;
        }
    }
}
