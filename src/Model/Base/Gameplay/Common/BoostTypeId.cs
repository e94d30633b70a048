/*
 * Numbers the kinds of boost: instant completions, resource production, resource consumption and
 * daily quests. Values are explicit and not in declaration order, and 11, 12 and 14 are unused.
 */
namespace Assets.Model.Base.Gameplay.Common

{
    public enum BoostTypeId

    {

        /// <summary>
        /// default(BoostTypeId) is 0, which is InstantBuilding rather than None, so an unset value
        /// must be set to None explicitly.
        /// </summary>
        None = -1,

        InstantBuilding = 0,

        InstantTechnology = 1,

        InstantTroopsOrder = 2,

        InstantTroopsQueue = 6,

        InstantSkill = 13,

        InstantInventoryItem = 15,

        ResourcesTitanite = 3,

        ResourcesUranium = 4,

        ResourcesMoney = 5,

        ResourcesConsumptionTitanite = 7,

        ResourcesConsumptionUranium = 8,

        ResourcesConsumptionMoney = 9,

        DailyQuest = 10

    }

}
