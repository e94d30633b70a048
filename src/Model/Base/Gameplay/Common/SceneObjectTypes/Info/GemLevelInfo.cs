/*
 * Three small data types for gems. GemBonus holds an attack bonus and one defence bonus per troop
 * group, GemLevelInfo wraps a GemBonus for one level of a GemTypeInfo, and ActiveGem pairs a gem
 * type id with a level.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info {
    public class GemBonus {
        [JsonAttribute("a")]
        public double AttackBonus;
        [JsonAttribute("i")]
        public double DefenceInfantryBonus;
        [JsonAttribute("r")]
        public double DefenceArmouredBonus;
        [JsonAttribute("t")]
        public double DefenceArtilleryBonus;
        [JsonAttribute("s")]
        public double DefenceAerospaceBonus;
    }

    public class GemLevelInfo {
        [JsonAttribute("b")]
        public GemBonus Bonus;
    }

    public class ActiveGem {
        [JsonAttribute("t")]
        public int GemTypeId;
        [JsonAttribute("l")]
        public int Level;
    }
}
