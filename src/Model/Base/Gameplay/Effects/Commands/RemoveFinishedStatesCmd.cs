/*
 * Clears finished states from the user's effects and drops effects left with neither an active nor
 * a next state, then signals the change and flags the derived boost effects for rebuilding. The
 * full-refresh path skips the removal and only raises the signals.
 */
using Assets.Model.Base.Network.GameServer;
using Void = Assets.Model.Base.Network.GameServer.Void;

namespace Assets.Model.Base.Gameplay.Effects.Commands
{
    public class RemoveFinishedStatesCmd : UserEditCmd<Void, Void>
    {
        public RemoveFinishedStatesCmd()
        {
            Init ("EffectManager.RemoveFinishedStates", Void.Instance);
        }

        protected override void Edit (UserEditContext user, Void input, Void output)
        {
            user.Effect.RemoveOutdatedStates ();
            user.Effect.OnEffectsChanged.Enqueue ();
            user.Effect.MarkAsDirtyAdditionalEffects();
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, Void input, Void output)
        {
            user.Effect.OnEffectsChanged.Enqueue ();
            user.Effect.MarkAsDirtyAdditionalEffects ();
        }
    }
}
