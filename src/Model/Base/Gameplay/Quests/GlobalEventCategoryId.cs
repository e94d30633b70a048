/*
 * Global event categories: Quest 0 and StaticDiscount 1.
 */
namespace Assets.Model.Base.Gameplay.Quests

{
    public enum GlobalEventCategoryId

    {

        Quest,

        StaticDiscount

    }

}
