/*
 * Applies a money resource-consumption boost. It first snapshots the existing consumption boosts
 * into the undo state. It then adds or prolongs the money boost and schedules a local notification
 * for its expiry. Undo restores the whole snapshot instead of reversing the arithmetic. Both
 * directions mark the user's additional effects dirty so that they get recalculated.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    public class ResourceConsumptionApplier : ItemApplier
    {
        public ResourceConsumptionApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.ResourceConsumptionData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            ResourceConsumptionData data = item.ResourceConsumptionData;

            state.BoostState = new BoostUndoState(item);
            // The snapshot is taken before any change. A null or empty list leaves
            // ConsumptionBoostsBefore empty, so Undo then restores an empty set.
            if (!ReferenceEquals(GameData.ConstructionData.ResourceConsumptionBonusBoosts, null) &&
                GameData.ConstructionData.ResourceConsumptionBonusBoosts.Count > 0)
            {
                foreach (ResourceConsumptionBonusBoost boostBefore in GameData.ConstructionData.ResourceConsumptionBonusBoosts)
                {
                    state.BoostState.ConsumptionBoostsBefore.Add(boostBefore.Clone());
                }
            }

            // Only the Money component of data.Resources is handled here. The count argument is
            // not used, so the boost amount and duration apply once per call.
            if (data.Resources.Money > 0)
            {
                // Returns the boost's resulting expiry time, which is the value used for the
                // notification.
                var moneyExp = GameData.ConstructionData.AddOrProlongBoost(User.Normalization.Time,
                                                                           BoostTypeId.ResourcesConsumptionMoney,
                                                                           (int) data.Resources.Money,
                                                                           data.Duration);
                AppModel.LocalNotifications.ScheduleResourceConsumptionBoostExpiration((int) BoostTypeId.ResourcesConsumptionMoney, moneyExp);
            }

            User.Effect.MarkAsDirtyAdditionalEffects();
        }

        public override void Undo(ItemUndoState state, int count)
        {
            GameData.ConstructionData.UpdateResourceConsumptionBoosts(state.BoostState.ConsumptionBoostsBefore);

            User.Effect.MarkAsDirtyAdditionalEffects();
        }
    }
}
