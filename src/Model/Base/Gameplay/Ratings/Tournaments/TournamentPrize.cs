/*
 * Holds the cached reward scales of one tournament prototype: one list for user ratings and one
 * for alliance ratings.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Quests;

namespace Assets.Model.Base.Gameplay.Ratings.Tournaments
{
    public class TournamentPrize
    {
        public List<BonusScale> UserRatingToBonuses { get; set; }

        public List<BonusScale> AllianceRatingToBonuses { get; set; }
    }
}
