/*
 * Completion states: InProgress 0 and Completed 9; Completed has the same value as in
 * QuestStateId.
 */
namespace Assets.Model.Base.Gameplay.Quests.Completions

{
    public enum QuestCompletionStateId

    {

        InProgress = 0,

        Completed = 9

    }

}
