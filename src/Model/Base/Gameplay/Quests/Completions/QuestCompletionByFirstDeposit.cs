/*
 * Serialised first-deposit condition data, with no logic.
 */
namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    using Json;

    public class QuestCompletionByFirstDeposit
    {
        [JsonAttribute("c")]
        public int CurrentDepositCount;

        [JsonAttribute("s")]
        public bool ShowOnLogin;

        [JsonAttribute("w")]
        public int Weight;
    }
}
