/*
 * Marks its atlases as the sector atlas type.
 */
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Base.Controls.MainScene.Sector
{
    public class SectorAtlasesHolder : AtlasHolderBehavior
    {
        public override AtlasTypes AtlasesType
        {
            get { return AtlasTypes.Sector; }
        }
    }
}
