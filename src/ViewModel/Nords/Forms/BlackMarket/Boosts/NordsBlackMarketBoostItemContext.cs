/*
 * Adds a whole-number acceleration percentage for travel boosts, derived from the boost's speed-up
 * coefficient.
 */
using System;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Forms.BlackMarket.BoostItems;

namespace Assets.ViewModel.Nords.Forms.BlackMarket.Boosts
{
    public class NordsBlackMarketBoostItemContext : BlackMarketBoostItemContext
    {
        public readonly Assets.ViewModel.Base.Common.Contextes.Core.IntProperty AccelerationValueWithoutPercent = new Assets.ViewModel.Base.Common.Contextes.Core.IntProperty();

        protected override void SetParameters(UserReadContext user)
        {
            base.SetParameters(user);
            // For example, a coefficient of 0.75 gives round(0.25 × 100) = 25. Boosts that are not
            // travel boosts leave the property at its previous value.
            if (IsTravelBoost)
                AccelerationValueWithoutPercent.Set((int)Math.Round((1d - BaseItem.BoostData.SpeedUpCoeficient) * 100d));
        }
    }
}
