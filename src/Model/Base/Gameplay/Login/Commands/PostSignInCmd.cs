/*
 * Game-server command sent after sign-in that applies the returned radar, rating and rating-prize
 * data to the local model. Each part of Output is applied only when it is present, and a null
 * result changes nothing. Unless the command was explicitly aborted, a failure is logged together
 * with GameServerConnectionStatus's consecutive-error counters.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class PostSignInCmd : GameCmd<PostSignInCmd.Output>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public PostSignInCmd()
        {
            Init("PostSignIn");
        }

        protected override void OnOk(Output result)
        {
            if(result == null)
                return;
            // All updates run inside one user edit scope, which the using block disposes when it
            // ends, even if an update throws.
            using (var userEc = AppModel.EditUser())
            {
                if (result.RadarResult != null)
                {
                    // The radar level is read from the sector inside the same edit scope, so the
                    // locations are refreshed against the current level.
                    var radarLevel = userEc.Sector.GetRadarLevel();
                    userEc.Locations.UpdateRadarLocations(radarLevel, result.RadarResult);
                }
                if (result.RatingResult != null)
                {
                    AppModel.Ratings.Update(AppModel.UserId, result.RatingResult);
                }
                if (result.RatingPrizes != null)
                {
                    foreach (var ratingPrize in result.RatingPrizes)
                    {
                        // Prizes are updated one dictionary key at a time; this loop does not
                        // touch rating ids that are missing from the response.
                        AppModel.Ratings.UpdatePrizes(ratingPrize.Key, ratingPrize.Value);
                    }
                }
            }
        }
        protected override void OnError(FaultDto faultDto)
        {
            if(!ExplicitlyAborted)
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(), GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);
        }
        public class Output
        {
            [Json("m")]
            public MapOutput RadarResult;
            [Json("r")]
            public UserRatingsOutput RatingResult;
            [Json("p")]
            public Dictionary<int, List<UserPrize>> RatingPrizes;
        }
    }
}
