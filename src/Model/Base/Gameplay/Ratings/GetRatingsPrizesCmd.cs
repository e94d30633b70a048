/*
 * Fetches prize lists for several rating types in one request. It serves them from the rating
 * store when each type is already cached, and stores every list the server returns under its own
 * type.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class GetRatingsPrizesCmd : GameCmd<RatingType[], List<GetRatingsPrizesCmd.Output>>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly RatingType[] _ratingTypes;

        public GetRatingsPrizesCmd(params RatingType[] ratingTypes)
        {
            _ratingTypes = ratingTypes;
            Init("Rating.GetPrizes2", ratingTypes);
        }

        /// <summary>
        /// The cache counts as a hit only when every requested type already has prizes; one missing
        /// type sends the whole request. A hit answers with the cached prizes.
        /// </summary>
        protected override bool OnStarting()
        {
            // With no types passed, the loop never runs, so an empty list is reported as cached.
            var cached = new List<Output>();
            foreach (var ratingType in _ratingTypes)
            {
                var prizes = AppModel.Ratings.GetPrizes(ratingType);
                if (prizes == null) return false; 
                cached.Add(new Output { RatingType = ratingType, Prizes = prizes });
            }

            Response.InitFromCache(cached);
            return true;
        }

        protected override void OnOk(List<Output> result)
        {
            if (result == null)
            {
                return;
            }

            foreach (var output in result)
            {
                // The first entry without prizes is logged and ends the loop. Lists stored before
                // it stay, and lists after it are not stored even if the server sent them.
                if (output.Prizes == null)
                {
                    Log.ErrorFormat("Server did not return prizes for rating [RatingType: {0}]", (int)output.RatingType);
                    return;
                }

                // Each list replaces whatever was cached for its type.
                AppModel.Ratings.UpdatePrizes((int) output.RatingType, output.Prizes);
            }
        }

        public class Output
        {
            [Json("t")] public RatingType RatingType;
            [Json("p")] public List<UserPrize> Prizes;
        }
    }
}
