/*
 * Loads a user's ratings with their positions. OnStarting returns true only while the cached
 * all-time entry for that user is younger than the store's update timeout. On success the cached
 * entries for that user are rewritten.
 */
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class GetUserRatingsCmd : GameCmd<long, UserRatingsOutput>
    {
        private readonly long _userId;
        
        public GetUserRatingsCmd(long userId)
        {
            _userId = userId;
            Init("Rating.GetUserRatingsWithPosition", userId);
        }

        protected override bool OnStarting()
        {
            var user = AppModel.Ratings[_userId, RatingPeriod.AllTime];
            if (user == null)
            {
                return false;
            }

            var currentDateTime = AppModel.ServerTime.UtcNow;
            var dateTime = user.LastUpdateTime;
            var timeDifference = currentDateTime - dateTime;
            // With the 10-minute timeout, an entry 11 minutes old gives false, while one exactly
            // 10 minutes old still gives true.
            if (timeDifference > AppModel.Ratings.UserRatingUpdateTimeout)
                return false;
            
            return true;
        }

        protected override void OnOk(UserRatingsOutput result)
        {
            if (result == null) return;
            AppModel.Ratings.Update(_userId, result);
        }
    }
}
