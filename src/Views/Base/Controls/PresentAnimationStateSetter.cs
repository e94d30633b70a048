/*
 * Declares non-generic subclasses of the generic state key and animation state setter, both closed
 * over the session chest state enum, so they can be used as concrete serializable components.
 */
using Assets.Views.Base.Common.Animations;
using static Assets.ViewModel.Base.Controls.MainScene.Sector.SessionChestLoyaltyIconContext;

namespace Assets.Views.Base.Controls {
    [System.Serializable]
    public class StateKey : Assets.Views.Base.Common.Animations.StateKey<Assets.ViewModel.Base.Controls.MainScene.Sector.SessionChestLoyaltyIconContext.SessionChestState> {
    }
    public class PresentAnimationStateSetter : Assets.Views.Base.Common.Animations.AnimationStateSetter<Assets.ViewModel.Base.Controls.MainScene.Sector.SessionChestLoyaltyIconContext.SessionChestState, StateKey> {
    }
}
