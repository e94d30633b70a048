/*
 * Supplies the id sets an alliance emblem is built from (backgrounds, colors and logos) and says
 * whether a given background has a mask.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Embassy {
    //------------------------------------------------------------------
    public interface IAllianceEmblemDataProvider {
        int[] BackgroundIds { get; }
        int[] ColorIds { get; }
        int[] LogoIds { get; }
        bool IsBackgroundHasMask(int backgroundId);
    }
}
