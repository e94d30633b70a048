/*
 * Finds a story step by story id and then by step id. It returns null when the story or the step
 * is missing.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Raids.Data;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticStoryLocationsData
    {
        public List<RaidLocationStoryType> RaidLocationStoryTypes;

        public RaidLocationStoryTypeStep GetStoryStep(int storyId, int stepId)
        {
            // SingleOrDefault throws InvalidOperationException if two stories share a StoryId.
            var storyType = RaidLocationStoryTypes.SingleOrDefault(s => s.StoryId == storyId);
            if (storyType == null)
            {
                return null;
            }
            // It also throws InvalidOperationException if two steps of the story share a StepId.
            return storyType.Steps.SingleOrDefault(s => s.StepId == stepId);
        }
    }
}
