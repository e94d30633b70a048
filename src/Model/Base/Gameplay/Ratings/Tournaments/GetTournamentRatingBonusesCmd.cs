/*
 * Fetches the tournament reward scales for users and alliances, with a per-prototype cache in
 * AppModel.Ratings. Before the request, OnStarting looks in the cache and, on a hit, fills the
 * response from it. A server reply is written back into that cache by OnOk.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
    public class GetTournamentRatingBonusesCmd : GameCmd<int, GetTournamentRatingBonusesCmd.Output>
    {
        /// <summary>
        /// Kept because the request body is only the bare int, and both OnStarting and OnOk need
        /// the id as the cache key.
        /// </summary>
        private readonly int _prototypeId;

        public GetTournamentRatingBonusesCmd(int prototypeId)
        {
            _prototypeId = prototypeId;
            Init("Rating.GetTournamentRatingBonuses", prototypeId);
        }

        /// <summary>
        /// A null cache entry returns false and the request goes ahead. Otherwise the cached lists
        /// are wrapped in an Output and the method returns true.
        /// </summary>
        protected override bool OnStarting()
        {
            var prize = AppModel.Ratings.GetTournamentPrizes(_prototypeId);
            if (prize == null)
            {
                return false;
            }

            Response.InitFromCache(new Output
            {
                TournamentUserRatingToBonuses = prize.UserRatingToBonuses,
                TournamentAllianceRatingToBonuses = prize.AllianceRatingToBonuses
            });
            return true;
        }

        /// <summary>
        /// A null result leaves the cache as it was, so a cached entry is never cleared by an empty
        /// reply.
        /// </summary>
        protected override void OnOk(Output result)
        {
            if (result != null)
            {
                AppModel.Ratings.UpdateTournamentPrizes(_prototypeId, new TournamentPrize
                    {
                        UserRatingToBonuses = result.TournamentUserRatingToBonuses, 
                        AllianceRatingToBonuses = result.TournamentAllianceRatingToBonuses
                    });
            }
        }

        /// <summary>
        /// "lrb" holds the user reward scale and "larb" the alliance one.
        /// </summary>
        public class Output
        {
            [Json("lrb")]
            public List<BonusScale> TournamentUserRatingToBonuses;

            [Json("larb")]
            public List<BonusScale> TournamentAllianceRatingToBonuses;
        }
    }
}
