/*
 * Handles the expiry of a resource consumption bonus boost. If a matching boost type exists and
 * the auto-renewal flag is on, the boost is extended and charged; otherwise it is removed.
 * Additional effects are marked dirty afterwards in every case.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventConsumptionBonusBoostFinished : NEvent
    {
        private readonly ResourceConsumptionBonusBoost _consumptionBoost;
        public NEventConsumptionBonusBoostFinished(ResourceConsumptionBonusBoost consumptionBoost, DateTime time) : base(time)
        {
            _consumptionBoost = consumptionBoost;
        }
        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            var constructionData = user.ConstructionData;
            var boostType = StaticData.GetResourceConsumptionBonusBoostType(_consumptionBoost.TypeId, _consumptionBoost.BoostPercentage);

            // Unlike mining boosts, one renewal flag covers all consumption boosts.
            if (boostType != null && constructionData.ResourceConsumptionBonusBoostAutoRenewal)
            {
                if (user.Resources.IsEnough(boostType.Price))
                {
                    //Auto renewal
                    _consumptionBoost.Until += TimeSpan.FromHours(boostType.Period);
                    // The period is added to the previous Until, so the renewal continues from the
                    // old expiry rather than from the current time.
                    user.Resources.Substract(boostType.Price);
                }
                else
                {
                    //Remove boost if resource not enough
                    constructionData.ResourceConsumptionBonusBoosts.Remove(_consumptionBoost);
                    // Running out of resources also switches auto-renewal off, so the next expiry
                    // takes the removal branch without trying another charge.
                    constructionData.ResourceConsumptionBonusBoostAutoRenewal = false;
                }
            }
            else
            {
                //Remove boost if boost-type closed for buying or auto renewal disable
                constructionData.ResourceConsumptionBonusBoosts.Remove(_consumptionBoost);
            }

            user.Effect.MarkAsDirtyAdditionalEffects();
        }
    }
}
