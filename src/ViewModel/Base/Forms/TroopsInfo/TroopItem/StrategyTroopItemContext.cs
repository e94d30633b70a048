/*
 * Shows a strategy troop's support capacity and bonus. Set stores the troop type and hands off to
 * Refresh, which recomputes every figure from the user, the real support group and the troop
 * count. Refresh does nothing until a type is stored, and it can be called again to update the
 * figures in place.
 */
using System;
using System.Collections.Generic;

using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

using JetBrains.Annotations;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
    public class StrategyTroopItemContext : SimpleContext
    {
        public readonly StringProperty Capacity = new StringProperty();
        public readonly LongProperty MaxCapacity = new LongProperty();
        public readonly FloatProperty SupportGroupCapacityVal = new FloatProperty();
        public readonly StringProperty Bonus = new StringProperty();
        public readonly StringProperty MaxBonus = new StringProperty();
        public readonly StringProperty CurrentBonus = new StringProperty();

        public SceneObjectType SceneObjectType;

        /// <summary>
        /// The current bonus, already capped at the maximum, readable by other code after Refresh.
        /// </summary>
        public double CurrBonus { get; private set; }

        public void Set(UserReadContext user, SceneObjectType sceneObjectType, TroopsCount strategyCount, Dictionary<int, long> realSupportGroup)
        {
            SceneObjectType = sceneObjectType;
            Refresh(user, realSupportGroup, strategyCount);
        }

        public void Refresh(UserReadContext user, Dictionary<int, long> realSupportGroup, TroopsCount count)
        {
            if (SceneObjectType == null)
                return;
            // Вместимость
            MaxCapacity.Set(!count.TotalCount.HasValue
                                    ? 0
                                    : SceneObjectType.TroopsInfo.SupportParameters.Capacity*
                                      count.TotalCount.Value);

            // Capacity shows the total of the real support group, measured against a maximum of
            // per-unit capacity times the troop total, or zero when the total is missing.
            var selectedSupportCount = TroopsItemHelper.GetSupportGroupCount(realSupportGroup);
            Capacity.Set(selectedSupportCount);

            // Fill ratio: 30 selected of a 120 maximum gives 0.25; a zero maximum gives 0 instead
            // of dividing.
            SupportGroupCapacityVal.Set(MaxCapacity.Value != 0 ? (float)selectedSupportCount / (long)MaxCapacity.Value : 0);

            // Бонус
            var maxBonus = user.Troops.GetStrategyMaxBonus(SceneObjectType, count.TotalCount ?? 0);

            var currBonus = TroopsItemHelper.GetStrategyBonus(user, realSupportGroup,
                                                               SceneObjectType, maxBonus);
            // The helper's bonus is capped so the shown current bonus never exceeds the maximum.
            CurrBonus = Math.Min(currBonus, maxBonus);

            // The localized label is followed by the capped bonus.
            CurrentBonus.SetWithFormat("{0} {1}", Localizer.Instance.Localize("forms-troopsSending-strategyTroop-bonus"),
                                        CurrBonus);
            MaxBonus.Set(maxBonus);
        }
    }
}
