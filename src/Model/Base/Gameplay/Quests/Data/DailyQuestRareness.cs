/*
 * Rareness grades from Basic at 1 to Epic at 5; 0 names none.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data

{
    public enum DailyQuestRareness

    {



        Basic = 1,



        Common,



        Uncommon,



        Rare,



        Epic

    }

}
