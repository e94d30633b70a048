/*
 * Fetches the prize list for one rating type and stores what the server returns. When the rating
 * store already holds a list for that type, it is served from there.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.LoyalityProgram.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings
{
    public class GetRatingPrizesCmd : GameCmd<RatingType, GetRatingPrizesCmd.Output>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly RatingType _ratingType;

        public GetRatingPrizesCmd(RatingType ratingType)
        {
            _ratingType = ratingType;
            Init("Rating.GetPrizes", ratingType);
        }

        /// <summary>
        /// Returns false when no prizes are cached for the type; otherwise Response is filled with
        /// the cached list and the method returns true.
        /// </summary>
        protected override bool OnStarting()
        {
            var prizes = AppModel.Ratings.GetPrizes(_ratingType);
            if (prizes == null) return false;

            Response.InitFromCache(new Output
            {
                Prizes = prizes,
                RatingType = _ratingType
            });
            return true;
        }

        protected override void OnOk(Output output)
        {
            // A missing list is logged with the type's numeric value and the cache stays
            // unchanged, so OnStarting will still find nothing cached for this type.
            if (output.Prizes == null)
            {
                Log.ErrorFormat("Server not returned prizes for rating [RatingType: {0}]", (int)_ratingType);
                return;
            }

            AppModel.Ratings.UpdatePrizes((int) _ratingType, output.Prizes);
        }

        public class Output
        {
            [Json("t")] public RatingType RatingType;
            [Json("p")] public List<UserPrize> Prizes;
        }
    }
}
