using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Ratings;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// Applies the post-sign-in response: radar locations, user ratings and rating prizes.
    /// </summary>
    public class PostSignInCmd : GameCmd<PostSignInCmd.Output>
    {
        public class Output
        {
            [Json("m")]
            public MapOutput RadarResult;

            [Json("r")]
            public UserRatingsOutput RatingResult;

            [Json("p")]
            public Dictionary<int, List<UserPrize>> RatingPrizes;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PostSignInCmd()
        {
            Init("PostSignIn");
        }

        protected override void OnOk(Output result)
        {
            // A null result leaves the user model untouched.
            if (result == null)
            {
                return;
            }

            using (UserEditContext user = AppModel.EditUser())
            {
                if (result.RadarResult != null)
                {
                    // Radar locations are applied at the sector's current radar level, read from
                    // the same edit context.
                    int level = user.Sector.GetRadarLevel();

                    user.Locations.UpdateRadarLocations(level, result.RadarResult);
                }

                if (result.RatingResult != null)
                {
                    AppModel.Ratings.Update(AppModel.UserId, result.RatingResult);
                }

                // Each section is optional; a missing one is skipped, and the data already held
                // for it is kept as it is.
                if (result.RatingPrizes != null)
                {
                    foreach (var kv in result.RatingPrizes)
                        AppModel.Ratings.UpdatePrizes(kv.Key, kv.Value);
                }
            }
        }

        protected override void OnError(FaultDto faultDto)
        {
            // Explicitly aborted requests log nothing.
            if (!ExplicitlyAborted)
            {
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(), GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);
            }
        }
    }
}
