/*
 * Nords command center, which replaces the base troops-in-sector tab with one built on
 * NordsTroopsInSectorContext.
 */
using Assets.ViewModel.Base.Common.Contextes.Tabs;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;

namespace Assets.ViewModel.Nords.Forms.CommandCenter
{
    public class NordsCommandCenterContext : CommandCenterContext
    {
        public NordsCommandCenterContext()
        { }

        protected override TabItem GetTroopsInSectorTab()
        {
            return new TabItem(new NordsTroopsInSectorContext());
        }
    }
}
