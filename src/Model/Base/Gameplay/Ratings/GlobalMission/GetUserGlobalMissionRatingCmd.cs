/*
 * Fetches the current user's global mission position and points and records them in the rating
 * store. The store also stamps the update time that OnStarting compares with
 * UserRatingUpdateTimeout.
 */
using Json;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings.GlobalMission
{
    public class GetUserGlobalMissionRatingCmd : GameCmd<GetUserGlobalMissionRatingCmd.Output>
    {
        public GetUserGlobalMissionRatingCmd()
        {
            Init("Rating.GetUserGlobalMissionRating");
        }

        protected override bool OnStarting()
        {
            // Returns false when nothing was ever recorded or when the last record is older than
            // the timeout. Example: a record 4 minutes old against the 10-minute limit gives true.
            if (AppModel.Ratings.LastGlobalMissionUpdate == null)
                return false;
            
            var currentDateTime = AppModel.ServerTime.UtcNow;
            var dateTime = AppModel.Ratings.LastGlobalMissionUpdate;
            var timeDifference = currentDateTime - dateTime;
            
            if (timeDifference > AppModel.Ratings.UserRatingUpdateTimeout)
                return false;
            
            return true;
        }

        protected override void OnOk(Output result)
        {
            if (result == null) return;
            AppModel.Ratings.UpdateGlobalMission(result.Position, result.Points);
        }

        public class Output
        {
            [Json("p")] public int Position;
            [Json("i")] public long Points;
        }
    }
}
