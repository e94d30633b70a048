/*
 * Story map item that takes its context from the parent StoryMapContext's LevelUpMissions list, at
 * the inherited ItemIndex.
 */
using System.Collections.ObjectModel;
using Assets.ViewModel.Base.Forms.Radar;

namespace Assets.Views.NGUI.Controls.Bindings
{
    public class StoryMapLevelUpItemDataContext : StoryMapItemDataContext
    {
        #region Overrides
        protected override ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext)
        {
            return parentContext.LevelUpMissions;
        }
        #endregion
    }
}
