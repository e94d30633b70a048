/*
 * Records a story's completed step id; RaidWrapper reads a missing entry as 0.
 */
namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public class UserStoryInfo
    {
        [Json.Json("s")]
        public int CompletedStep;

        public UserStoryInfo()
        {
        }
    }
}
