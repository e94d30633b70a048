/*
 * Skill types and skill point settings read from JSON, plus a lookup by skill type id.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Skills;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticSkillData
    {
        [JsonAttribute("s")] public List<SkillType> SkillTypes;
        [JsonAttribute("r")] public int SkillPointsForRaidLocationLevel;

        [JsonAttribute("d")] public Resources[] PointsDiscardPriceByAttempt;

        [JsonAttribute("p")] public Dictionary<int, int> SkillPointsPerLevel;

        public SkillType GetSkillType(int typeId)
        {
            // Returns null when no type has the id. SingleOrDefault throws
            // InvalidOperationException if two types share it.
            return SkillTypes.SingleOrDefault(s => s.Id == typeId);
        }
    }
}
