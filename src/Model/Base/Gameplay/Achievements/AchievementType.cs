/*
 * Static definition of an achievement type: its id and a list of per-level prize descriptions.
 * Each level covers troops, resources, skill points, gold, construction blocks, black market
 * items, VIP points and a robbery counter, all read from JSON by single-letter keys.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Troops;
using Json;
using JetBrains.Annotations;

namespace Assets.Model.Base.Gameplay.Achievements
{
    public class AchievementType
    {
		[JsonAttribute("i")]
		public AchievementTypeId TypeId;
		[JsonAttribute("l")]
		public List<AchievementTypeLevelInfo> LevelInfos;
    }

    public class AchievementTypeLevelInfo
    {
        [JsonAttribute("t")]
        public Troops.Troops TroopsPrize;
        [JsonAttribute("r")]
        public Resources Resources;
        [JsonAttribute("e")]
        public int SkillPoints;
        [JsonAttribute("p")]
        public double GoldMoneyPrize;
        [JsonAttribute("c")]
        public int ConstructionBlockPrize;
        [JsonAttribute("b")]
        public Dictionary<int, int> BlackMarketItemsPrize;
		[JsonAttribute("z")]
		public int VipPoints;
		[JsonAttribute("x")]
		public int RobberyCounter;
    }
}
