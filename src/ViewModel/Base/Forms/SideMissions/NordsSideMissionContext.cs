/*
 * Adds a banner image choice to the side mission form, picked from the current step. It maps step
 * thresholds to image indexes and sets ImageId after the base refresh.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.SideMissions
{
	public class NordsSideMissionContext : SideMissionContext
	{
		public readonly IntProperty ImageId = new IntProperty();
	    /// <summary>
	    /// Keys are the lowest step of each range: steps 0 to 12 use image 1, and step 13 and above
	    /// use image 2.
	    /// </summary>
	    private static readonly Dictionary<int, int> BannerImageLevelToIndexes = new Dictionary<int, int>
	    {
	        {0, 1},
	        {13, 2},
	    };

		protected override void Refresh(UserReadContext user)
		{
			base.Refresh(user);
		    ImageId.Set(GetImageIndex(CurrentState.StepId));
		}

	    private static int GetImageIndex(int stepId)
	    {
            var lastIndex = BannerImageLevelToIndexes.Count - 1;
            // An entry matches when stepId is at least its key and below the next key. The last
            // entry has no upper bound, so stepId 5 gives 1 and stepId 20 gives 2.
            foreach (var level in BannerImageLevelToIndexes.Where((level, index) =>
                stepId >= level.Key &&
                (index == lastIndex || stepId < BannerImageLevelToIndexes.ElementAt(index + 1).Key)))
            {
                return level.Value;
            }
	        // Reached only when no entry matches, for example a negative stepId.
	        return 1;
	    }
	}
}
