/*
 * Story map item whose context is the entry at the inherited ItemIndex in the parent
 * StoryMapContext's SideMissions list. Through the base class, an index past the end of the list
 * hides the item.
 */
using System.Collections.ObjectModel;
using Assets.ViewModel.Base.Forms.Radar;

namespace Assets.Views.NGUI.Controls.Bindings
{
    /// <summary>
    /// Обработчик дополнительных миссий
    /// </summary>
    public class StoryMapStoryItemDataContext : StoryMapItemDataContext
    {
        #region Overrides
        protected override ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext)
        {
            return parentContext.SideMissions;
        }
        #endregion
    }
}
