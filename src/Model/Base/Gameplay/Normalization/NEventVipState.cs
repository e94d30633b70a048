/*
 * Handles the end of the active VIP period; the event time is the state's EndTime. If Continue is
 * set and the activator and price are known, the status is renewed when the user can afford it.
 * Otherwise, or when the user cannot pay, the active state is cleared and acceleration is
 * recomputed.
 */
using System;
using Assets.Model.Base.Gameplay.Vip.Data;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventVipState : NEvent
    {
        public NEventVipState(VipState state) : base(state.EndTime)
        {}

        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            var activeState = user.Vip.ActiveState;

            var vipActivator = Static.StaticData.Current.BlackMarketData.GetType(activeState.ActivatorId);

            var price = user.Shop.GetBlackMarketItemPrice(vipActivator);

            if (activeState.Continue && vipActivator != null && price != null)
            {
                if (!user.Resources.IsEnough(price))
                {
                    user.Messages.VipStatusContinued(vipActivator.Id, false);
                }
                else
                {
                    // The new period starts at the old EndTime, not at the current time: an
                    // EndTime of 12:00 with DurationSeconds 3600 gives a period from 12:00 to
                    // 13:00.
                    activeState.StartTime = activeState.EndTime;
                    activeState.EndTime =  activeState.StartTime.AddSeconds(vipActivator.VipActivatorData.DurationSeconds);

                    user.Resources.Substract(price);
                    user.Messages.VipStatusContinued(vipActivator.Id, true);
                    return;
                }
            }

            if (AppModel.Settings.Features.IsCheatGrabFixed)
            {
                var containsUserVipBonusRobberyLevel = Static.StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel).RobberyCountBonus != 0;
                if (containsUserVipBonusRobberyLevel)
                {
                    // The state is cleared before the refresh so that the robbery date is computed
                    // without the VIP bonus.
                    user.Vip.ActiveState = null;
                    user.Units.RefreshNextAvailableRobberyDate();
                }
            }

            user.Vip.ActiveState = null;
            user.ConstructionData.UpdateAcceleration(user, Time);
        }
    }
}
