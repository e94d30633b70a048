/*
 * Atlas holder behaviour that declares the global map atlas type.
 */
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.NGUI.Controls.MainScene.Map
{
    public class GlobalMapAtlasesHolder : AtlasHolderBehavior
    {
        public override AtlasTypes AtlasesType { get { return AtlasTypes.GlobalMap; } }
    }
}
