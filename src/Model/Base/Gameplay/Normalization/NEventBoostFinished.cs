/*
 * Handles the expiry of a resource mining boost. The boost is either renewed for another period
 * and charged to the user, or removed from the construction data. The boost type is looked up from
 * static data by type id and percentage. A missing type, a disabled auto-renewal flag for that
 * resource, or too few resources each lead to removal. Additional effects are marked dirty in
 * every branch so that the change is picked up.
 */
using System;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Normalization
{
    public class NEventBoostFinished : NEvent
    {
        private readonly ResourceMiningBoost _miningBoost;
        public NEventBoostFinished(ResourceMiningBoost miningBoost, DateTime time) : base(time)
        {
            _miningBoost = miningBoost;
        }
        protected override void PostProcess(UserEditContext user, DateTime fromTime)
        {
            var constructionData = user.ConstructionData;
            // A null result means no type matches this id and percentage, and the check below
            // treats that like disabled renewal. Type ids other than the three resource types skip
            // the flag checks, so they are renewed whenever their type exists.
            var boostType = StaticData.GetResourceMiningBoostType(_miningBoost.TypeId, _miningBoost.BoostPercentage);

            //Remove boost if boost-type closed for buying or auto renewal disabled
            if (boostType == null ||
                (_miningBoost.TypeId == BoostTypeId.ResourcesMoney && !constructionData.ResourceMiningBoostAutoRenewalMoney) ||
                (_miningBoost.TypeId == BoostTypeId.ResourcesTitanite && !constructionData.ResourceMiningBoostAutoRenewalTitanite) ||
                (_miningBoost.TypeId == BoostTypeId.ResourcesUranium && !constructionData.ResourceMiningBoostAutoRenewalUranium))
            {
                constructionData.ResourceMiningBoosts.Remove(_miningBoost);
                // Only the removal branches raise ResourceMiningBoostsChanged; a renewal does not.
                user.Construction.ResourceMiningBoostsChanged.Enqueue();
            }
            else if (user.Resources.IsEnough(boostType.Price))
            { 
                //Auto renewal
                _miningBoost.Until += TimeSpan.FromHours(boostType.Period);
                // The renewal adds Period hours to the old Until, not to the current time. For
                // example, a Period of 24 moves an Until of 10:00 to 10:00 the next day.
                user.Resources.Substract(boostType.Price);
            }
            else
            {
                //Remove boost if resource not enough
                constructionData.ResourceMiningBoosts.Remove(_miningBoost);
                user.Construction.ResourceMiningBoostsChanged.Enqueue();
            }

            user.Effect.MarkAsDirtyAdditionalEffects();
        }
    }
}
