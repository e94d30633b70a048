/*
 * Read-side view over the effects held in a user's UserGameData. Activity checks compare
 * ActiveState.Until with GameData.NormalizationTime, so an effect is active only while Until is
 * strictly later. GetAllEffects puts synthetic items built from construction boosts (consumption
 * reduction and mining boosts) in front of the stored items. Those synthetic items are cached in
 * AdditionalEffectsList and rebuilt only while AdditionalEffectsIsDirty is set. The attack and
 * defense bonuses read the Power of the first active effect of their type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Effects
{
	public abstract class EffectWrapperReadonly {
		/// <summary>
		/// Taken from the user through MustBeUpdatable. The EffectData property reads and writes
		/// straight through it, so replacing GameData.EffectData is visible here at once.
		/// </summary>
		protected UserGameData GameData;
	    /// <summary>
	    /// Cache of the boost-derived effects. It starts dirty so that the first read builds it.
	    /// </summary>
	    protected readonly List<EffectItem> AdditionalEffectsList = new List<EffectItem>();
	    protected bool AdditionalEffectsIsDirty = true;

        public UserEvent OnEffectsChanged = new UserEvent("EffectWrapper.OnChanged");

        public EffectWrapperReadonly(User user)
        {
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
        }

	    protected EffectData EffectData
	    {
	        get { return GameData.EffectData; }
            set { GameData.EffectData = value; }
	    }

		public bool HasData {
			get {
				return EffectData != null;
			}
		}

	    public List<EffectItem> EffectItems
	    {
            // Without data, each call returns a new empty list, so adding to it stores nothing.
            get { return HasData ? EffectData.EffectItems : new List<EffectItem>(); }
	    }

        public bool IsActiveEffectForCurrentUser(EffectTypeId typeId)
        {
            return IsActiveEffect(typeId, AppModel.UserId);
        }

        /// <summary>
        /// Matches type and target with any owner. An Until equal to the normalization time counts
        /// as expired. Only stored items are scanned, not the boost-derived ones.
        /// </summary>
        public bool IsActiveEffect(EffectTypeId typeId, long targetUserId)
        {
            if (!HasData) return false;
            DateTime currentTime = GameData.NormalizationTime;
            foreach (var effect in EffectData.EffectItems)
            {
                bool isEffectType = effect.TypeId == typeId && effect.TargetUserId == targetUserId;
                bool isActive = effect.ActiveState != null && effect.ActiveState.Until > currentTime;
                if (isEffectType && isActive)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as IsActiveEffect, but returns the first matching stored item in list order,
        /// or null.
        /// </summary>
        public EffectItem GetActiveEffect(EffectTypeId typeId, long targetUserId)
        {
            if (!HasData) return null;
            DateTime currentTime = GameData.NormalizationTime;
			foreach (var effect in EffectItems)
			{
				bool isEffectType = effect.TypeId == typeId && effect.TargetUserId == targetUserId;
                bool isActive = effect.ActiveState != null && effect.ActiveState.Until > currentTime;
				if (isEffectType && isActive)
				{
					return effect;
				}
			}
			return null;
		}

		/// <summary>
		/// Exact match on type, owner and target regardless of states, so finished or queued
		/// effects are found too. AddOrMergeEffect relies on this to detect an existing effect.
		/// </summary>
		public EffectItem FindEffect(EffectTypeId typeId, long ownerUserId, long targetUserId)
		{
			if (!HasData) return null;
			foreach (var effect in EffectData.EffectItems)
			{
				bool isEffectType = effect.TypeId == typeId && effect.TargetUserId == targetUserId && effect.OwnerUserId == ownerUserId;
				if (isEffectType)
				{
					return effect;
				}
			}
			return null;
		}

		public List<EffectItem> GetActiveEffectsAppliedToCurrentUser()
		{
			return GetActiveEffects(AppModel.UserId);
		}

		/// <summary>
		/// Goes through GetAllEffects, so boost-derived items are considered too. Their
		/// TargetUserId is left at 0, so they match only a targetUserId of 0.
		/// </summary>
		public List<EffectItem> GetActiveEffects(long targetUserId)
		{
            var res = new List<EffectItem>();

            if (!HasData) return res;

            DateTime currentTime = GameData.NormalizationTime;

		    foreach (var item in GetAllEffects())
		    {
                bool targetUserIdCondition = item.TargetUserId == targetUserId;
                bool stateCondition = item.ActiveState != null &&
                                      item.ActiveState.Until > currentTime;

                if (targetUserIdCondition && stateCondition)
                {
                    res.Add(item);
                }
		    }

            return res;
        }

	    /// <summary>
	    /// The additional list is fetched when this is called, but the Where and Concat run only
	    /// when the result is enumerated, using the time captured here. If the cache is rebuilt in
	    /// between, enumeration sees the rebuilt contents, since it is the same list object.
	    /// </summary>
	    public IEnumerable<EffectItem> GetAllActiveEffects()
	    {
            if (!HasData) return Enumerable.Empty<EffectItem>();
            DateTime currentTime = GameData.NormalizationTime;
            return GetAllEffects().Where(e => e.ActiveState != null && e.ActiveState.Until > currentTime);
	    }

	    /// <summary>
	    /// Returns stored effects owned by the current user whose FinishedState.Until is at or
	    /// before the normalization time.
	    /// </summary>
	    public List<EffectItem> GetExpiredEffects()
	    {
		    var res = new List<EffectItem>();

			if (!HasData) return res;

            var currentTime = GameData.NormalizationTime;
			foreach (var items in EffectItems)
			{
				bool ownerCondition = items.OwnerUserId == AppModel.UserId;
				bool stateCondition = items.FinishedState != null &&
				                      items.FinishedState.Until <= currentTime;
				if (ownerCondition && stateCondition)
				{
					res.Add(items);
				}
			}
			return res;
		}

        /// <summary>
        /// Derived items come first, so a FirstOrDefault lookup such as GetPowerEffect prefers them
        /// over stored items of the same type.
        /// </summary>
        public IEnumerable<EffectItem> GetAllEffects()
        {
            if (!HasData) return Enumerable.Empty<EffectItem>();
            var additionalEffect = GetAdditionalEffects();

            return additionalEffect.Concat(EffectItems);
        }

        public List<EffectItem> GetAdditionalEffects()
		{
		    if (AdditionalEffectsIsDirty)
		    {
                UpdateAdditionalEffects();
		    }
            return AdditionalEffectsList;
        }

        /// <summary>
        /// Checks the three consumption boosts, then the uranium, titanite and money mining boosts.
        /// A boost that is not running adds nothing. The dirty flag is cleared only after the
        /// rebuild is complete.
        /// </summary>
        protected void UpdateAdditionalEffects()
        {
            AdditionalEffectsList.Clear();

            var resourcesConsumptionMoneyBonus = GetConsumptionReduceEffectItem(BoostTypeId.ResourcesConsumptionMoney);
            if(resourcesConsumptionMoneyBonus != null)
                AdditionalEffectsList.Add(resourcesConsumptionMoneyBonus);

            var resourcesConsumptionUraniumBonus =
                GetConsumptionReduceEffectItem(BoostTypeId.ResourcesConsumptionUranium);
            if (resourcesConsumptionUraniumBonus != null)
                AdditionalEffectsList.Add(resourcesConsumptionUraniumBonus);

            var resourcesConsumptionTitaniteBonus =
                GetConsumptionReduceEffectItem(BoostTypeId.ResourcesConsumptionTitanite);
            if (resourcesConsumptionTitaniteBonus != null)
                AdditionalEffectsList.Add(resourcesConsumptionTitaniteBonus);

            var resourcesUraniumBonus = GetMiningBoostItem(BoostTypeId.ResourcesUranium);
            if (resourcesUraniumBonus != null)
                AdditionalEffectsList.Add(resourcesUraniumBonus);

            var resourcesTitaniteBonus = GetMiningBoostItem(BoostTypeId.ResourcesTitanite);
            if (resourcesTitaniteBonus != null)
                AdditionalEffectsList.Add(resourcesTitaniteBonus);

            var resourcesMoneyBonus = GetMiningBoostItem(BoostTypeId.ResourcesMoney);
            if (resourcesMoneyBonus != null)
                AdditionalEffectsList.Add(resourcesMoneyBonus);

            AdditionalEffectsIsDirty = false;
        }

        /// <summary>
        /// All three consumption boost types produce an item typed MoneyConsumptionReduce, whatever
        /// the boost type passed in. Power is the boost percentage, and TargetUserId and NextState
        /// stay at their defaults.
        /// </summary>
        protected EffectItem GetConsumptionReduceEffectItem(BoostTypeId boostType)
        {
            var effect = GameData.ConstructionData.GetActiveConsumptionBonusBoost(boostType);
            if (effect == null) return null;

            var state = new EffectItemState
            {
                Until = effect.Until,
                Power = effect.BoostPercentage
            };

            return new EffectItem
            {
                OwnerUserId = AppModel.UserId,
                TypeId = EffectTypeId.MoneyConsumptionReduce,
                ActiveState = state,
				FinishedState = null
			};

        }

        /// <summary>
        /// Only the money, uranium and titanite boost types map to an effect type. Any other type
        /// returns null before construction data is read.
        /// </summary>
        public EffectItem GetMiningBoostItem(BoostTypeId boostTypeId)
        {
            EffectTypeId effectTypeId;
            switch (boostTypeId)
            {
                case BoostTypeId.ResourcesMoney:
                    effectTypeId = EffectTypeId.MoneyMiningBoost;
                    break;
                case BoostTypeId.ResourcesUranium:
                    effectTypeId = EffectTypeId.UraniumMiningBoost;
                    break;
                case BoostTypeId.ResourcesTitanite:
                    effectTypeId = EffectTypeId.TitaniteMiningBoost;
                    break;
                default:
                    return null;
            }
            var effect = GameData.ConstructionData.GetMiningBoost(boostTypeId);
            if (effect == null) return null;

            var state = new EffectItemState
            {
                Until = effect.Until,
                Power = effect.BoostPercentage
            };

            return new EffectItem
            {
                TypeId = effectTypeId,
                OwnerUserId = AppModel.UserId,
                ActiveState = state,
                FinishedState = null
            };
        }

	    public double GetAttackPowerBonus()
	    {
	        return GetPowerEffect(EffectTypeId.UserAttackPowerBonus);
	    }

        public double GetDefensePowerBonus()
        {
            return GetPowerEffect(EffectTypeId.UserDefensePowerBonus);
        }

        /// <summary>
        /// Takes the first active effect of the type across derived and stored items. A missing
        /// effect or a null Power gives 0.0. For example, an active UserAttackPowerBonus with Power
        /// 0.15 returns 0.15.
        /// </summary>
        private double GetPowerEffect(EffectTypeId typeId)
        {
            var effect =
                GetAllActiveEffects()
                    .FirstOrDefault(e => e.TypeId == typeId); //Powerboost effect - семейство эффектов, только один флаг с разными типами сил может быть установлен
            return effect == null || effect.ActiveState.Power == null ? 0.0d : effect.ActiveState.Power.Value;
        }
    }
}
