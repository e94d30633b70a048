/*
 * Quest states with gaps: New 0, InProgress 5 and Completed 9.
 */
namespace Assets.Model.Base.Gameplay.Quests.Data

{
    public enum QuestStateId

    {

        New = 0,

        InProgress = 5,

        Completed = 9

    }

}
