/*
 * Quest bonus kinds numbered implicitly 0 to 10. ResourcesUranium is 0 here, unlike in
 * ResourceTypeId, so the two do not line up numerically.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data

{

    public enum QuestBonusTypeId

    {

        ResourcesUranium = 0,


        ResourcesTitanium,


        ResourcesMoney,


        ResourcesGoldMoney,


        Experience,


        SkillPoints,


        Worker,


        VipPoints,


        ResourcesBlackCrystals,


        ResourceBiochips,


        ResourcesConstructionItems

    }

}
