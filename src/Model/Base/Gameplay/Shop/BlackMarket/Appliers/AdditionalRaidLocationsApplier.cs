/*
 * Handles black-market items that carry raid-location bonus data by adding one to today's bonus
 * refresh count; Undo takes that one away again.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    public class AdditionalRaidLocationsApplier : ItemApplier
    {
        public AdditionalRaidLocationsApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.RaidLocationsBonusData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            // The count argument is ignored, so each call adds exactly one refresh whatever
            // quantity was bought.
            GameData.RaidData.TodayBonusRefreshesCount++;
        }

        public override void Undo(ItemUndoState state, int count)
        {
            GameData.RaidData.TodayBonusRefreshesCount--;
        }
    }
}
