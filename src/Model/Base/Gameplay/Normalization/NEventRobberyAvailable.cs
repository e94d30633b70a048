/*
 * Runs when another robbery becomes available and increments the user's robbery counter with the
 * flag false.
 */
using System;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventRobberyAvailable : NEvent
    {
        public NEventRobberyAvailable(DateTime value) : base(value) {}

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            user.Units.IncRobberyCounter(false);
        }
    }
}
