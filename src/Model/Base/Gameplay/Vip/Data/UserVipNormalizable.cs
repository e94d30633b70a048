using System;
using Assets.Model.Base.Gameplay.Normalization;

namespace Assets.Model.Base.Gameplay.Vip.Data
{
    /// <summary>
    /// Schedules the end of the active VIP period.
    /// </summary>
    public class UserVipNormalizable : INormalizable
    {
        public static readonly UserVipNormalizable Instance = new UserVipNormalizable();

        private UserVipNormalizable()
        {
        }

        /// <summary>
        /// The end of the active period, when it falls within (current, time].
        /// </summary>
        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            var state = user.Vip.ActiveState;
            if (state == null) return null;

            var current = user.Normalization.Time;
            return current < state.EndTime && state.EndTime <= time
                ? new NEventVipState(state)
                : null;
        }
    }
}
