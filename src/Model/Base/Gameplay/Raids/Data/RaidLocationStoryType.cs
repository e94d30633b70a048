/*
 * Static definition of one raid story and its steps.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Gameplay.Raids.Data
{
    public class RaidLocationStoryType
    {
        [Json.Json("i")]
        public int StoryId;
        [Json.Json("s")]
        public List<RaidLocationStoryTypeStep> Steps;
        [Json.Json("r")]
        public List<RaidLocationType> RaidLocationTypes;

        /// <summary>
        /// Returns the first step in list order whose id exceeds lastStepId, or null if none does.
        /// This relies on Steps being sorted by StepId.
        /// </summary>
        public RaidLocationStoryTypeStep GetNextStep(int lastStepId)
        {
            return Steps.FirstOrDefault(s => s.StepId > lastStepId);
        }
    }
}
