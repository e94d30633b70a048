/*
 * Atlas holder that reports its atlases as the Sector type.
 */
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.NGUI.Controls.MainScene.Sector {
    
    public class SectorAtlasesHolder : AtlasHolderBehavior {

        public override AtlasTypes AtlasesType { get { return AtlasTypes.Sector; } }
    }
}
