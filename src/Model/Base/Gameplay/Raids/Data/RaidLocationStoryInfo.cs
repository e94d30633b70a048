/*
 * Ties a location to a story id and step id; a null value marks a non-story location.
 */
namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public class RaidLocationStoryInfo
    {
        [Json.Json("i")]
        public int StoryId;
        [Json.Json("s")]
        public int StepId;
    }
}
