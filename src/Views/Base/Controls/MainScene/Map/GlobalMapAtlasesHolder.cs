/*
 * Atlas holder that reports the global map atlas type.
 */
using Assets.Views.Base.Common.Misc;

namespace Assets.Views.Base.Controls.MainScene.Map
{
    public class GlobalMapAtlasesHolder : AtlasHolderBehavior
    {
        public override AtlasTypes AtlasesType { get { return AtlasTypes.GlobalMap; } }
    }
}
