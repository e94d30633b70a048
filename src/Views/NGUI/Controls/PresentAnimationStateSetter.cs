/*
 * Binds the generic StateKey and AnimationStateSetter to
 * SessionChestLoyaltyIconContext.SessionChestState as concrete types, with the key marked
 * serializable.
 */
using System;
using Assets.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Views.Base.Common.Animations;
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    [Serializable]
    public class StateKey : StateKey<SessionChestLoyaltyIconContext.SessionChestState>
    {
    }

    public class PresentAnimationStateSetter : AnimationStateSetter<SessionChestLoyaltyIconContext.SessionChestState, StateKey>
    {
    }
}
