/*
 * Daily quest kinds numbered 1 to 3; 0 has no name.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data

{
    public enum DailyQuestKind

    {



        Daily = 1,



        Alliance,



        Vip

    }

}
