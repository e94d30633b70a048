/*
 * Tells normalization when the next effect expiry falls, so that it can schedule
 * NEventEffectItemFinished. A null event means no active state is due.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Normalization;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Effects
{
    public class UserEffectNormalizable : INormalizable
    {
        public static readonly UserEffectNormalizable Instance = new UserEffectNormalizable();

        public INEvent GetNextEvent(UserEditContext user, DateTime time)
        {
            DateTime? finishedDate = GetNextFinishedDate(user, time);
            return finishedDate == null ? null : new NEventEffectItemFinished(finishedDate.Value);
        }

        /// <summary>
        /// Returns the earliest active-state Until at or before time, lowering the bound as it
        /// scans. For example, with time 12:00 and Untils 11:00, 10:00 and 13:00, it moves to
        /// 11:00, then 10:00, skips 13:00 and returns 10:00. Expiries later than time are ignored,
        /// and null means none.
        /// </summary>
        DateTime? GetNextFinishedDate(UserEditContext user, DateTime time)
        {
            List<EffectItem> effectItems = user.Effect.EffectItems;
            if (effectItems == null) return null;
            DateTime? res = null;
            foreach (var effectItem in effectItems)
            {
                if (effectItem.ActiveState != null)
                {
                    if (effectItem.ActiveState.Until <= time)
                    {
                        time = effectItem.ActiveState.Until;
                        res = effectItem.ActiveState.Until;
                    }
                }
            }

            return res;
        }
    }
}
