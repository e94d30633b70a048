/*
 * Applies resource-mining boosts for Titanite, Uranium and Money. Before any change it snapshots
 * the existing mining boosts into the undo state. Each positive component then adds or prolongs
 * its own boost for the item's duration. Undo replaces the boosts with the snapshot and marks
 * effects dirty.
 */
using System;

using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    internal class ResourcesBoostApplier : ItemApplier
    {
        public ResourcesBoostApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.ResourcesBoostData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            Resources boost = item.ResourcesBoostData.Resources;

            state.BoostState = new BoostUndoState(item);
            if (!ReferenceEquals(GameData.ConstructionData.ResourceMiningBoosts, null) &&
                GameData.ConstructionData.ResourceMiningBoosts.Count > 0)
            {
                foreach (ResourceMiningBoost boostBefore in GameData.ConstructionData.ResourceMiningBoosts)
                {
                    state.BoostState.MiningBoostsBefore.Add(boostBefore.Clone());
                }
            }

            // Both values are overwritten by each later positive component, so they end up
            // describing the last boost applied in Titanite, Uranium, Money order.
            DateTime? boostExpiration = null;
            BoostTypeId? boostType = null;

            // Components are checked independently, so several boosts can be created in one call.
            // Example: Titanite 10 and Money 5 create two boosts.
            if (boost.Titanite > 0)
            {
                boostType = BoostTypeId.ResourcesTitanite;
                boostExpiration = GameData.ConstructionData.AddOrProlongBoost(
                    User.Normalization.Time,
                    boostType.Value,
                    (int) boost.Titanite,
                    TimeSpan.FromSeconds(item.ResourcesBoostData.DurationSeconds));
            }
            if (boost.Uranium > 0)
            {
                boostType = BoostTypeId.ResourcesUranium;
                boostExpiration = GameData.ConstructionData.AddOrProlongBoost(User.Normalization.Time,
                                                                               boostType.Value,
                                                                               (int) boost.Uranium,
                                                                               TimeSpan.FromSeconds(item.ResourcesBoostData.DurationSeconds));
            }
            if (boost.Money > 0)
            {
                boostType = BoostTypeId.ResourcesMoney;
                boostExpiration = GameData.ConstructionData.AddOrProlongBoost(User.Normalization.Time,
                                                                               boostType.Value,
                                                                               (int) boost.Money,
                                                                               TimeSpan.FromSeconds(item.ResourcesBoostData.DurationSeconds));
            }

            // Null only when no component was positive; in that case no notification is scheduled
            // and effects are not marked dirty. Otherwise one notification is scheduled, for the
            // last boost type. In the Titanite 10 / Money 5 example that is the Money expiry, and
            // no Titanite notification is scheduled.
            if (boostType != null)
            {
                AppModel.LocalNotifications.ScheduleResourceBoostExpiration((int) boostType.Value, boostExpiration.Value);
                User.Effect.MarkAsDirtyAdditionalEffects();
            }
        }

        /// <summary>
        /// Restores the snapshot and marks effects dirty unconditionally, even if Apply added no
        /// boost.
        /// </summary>
        public override void Undo(ItemUndoState state, int count)
        {
            GameData.ConstructionData.UpdateResourceMiningBoosts(state.BoostState.MiningBoostsBefore);
            User.Effect.MarkAsDirtyAdditionalEffects();
        }
    }
}
