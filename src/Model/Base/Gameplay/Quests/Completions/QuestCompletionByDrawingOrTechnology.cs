/*
 * Serialised condition data: a drawing id and a part number.
 */
namespace Assets.Model.Base.Gameplay.Quests.Completions
{
    using Json;

    public class QuestCompletionByDrawingOrTechnology
    {
        [JsonAttribute("i")] public int DrawingId;

        [JsonAttribute("l")] public int Part;
    }
}
