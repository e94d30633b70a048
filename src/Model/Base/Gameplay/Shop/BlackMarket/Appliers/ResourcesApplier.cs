using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    public class ResourcesApplier : ItemApplier
    {
        public ResourcesApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.ResourcesData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            User.Resources.Add(item.ResourcesData.Resources);
        }

        public override void Undo(ItemUndoState state, int count)
        {
            User.Resources.Substract(state.Item.ResourcesData.Resources);
        }
    }
}
