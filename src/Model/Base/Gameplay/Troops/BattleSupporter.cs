/*
 * JSON model of one supporter in a battle: the user, their initial troops and losses, and an
 * optional alliance rank.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Json;

namespace Assets.Model.Base.Gameplay.Troops
{
    public class BattleSupporter
    {
        [Json.Json("i")]
        public long UserId;
        [Json.Json("t")]
        public Troops TroopsInitial;
        [Json.Json("l")]
        public Troops TroopsLosses;
        [Json.Json("r")]
        public AllianceMemberRankId? AllianceRankId;
    }
}
