/*
 * Adds a temporary extra construction worker that lasts until the normalized current time plus the
 * item's duration. That expiry time is recorded in the undo state, and Undo uses it as the key to
 * remove the same worker. Each step refreshes User.Workers afterwards.
 */
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    public class ConstructionWorkersApplier : ItemApplier
    {
        public ConstructionWorkersApplier(UserWrapper wrapper, UserGameData gameData)
            : base(wrapper, gameData)
        {
        }

        public override bool IsApplicable(BlackMarketItem item)
        {
            return !ReferenceEquals(item.ConstructionWorkersData, null);
        }

        protected override void Apply(ItemUndoState state, BlackMarketItem item, int count)
        {
            // The expiry must be stored before the worker is added, because Undo has no other way
            // to identify which worker to remove.
            var until = User.Normalization.Time.Add(item.ConstructionWorkersData.Duration);

            state.AdditionalWorkerState = new ConstructionWorkerUndoState(until);

            GameData.ConstructionData.AddAdditionalConstructionWorker(until);
            User.Workers.Update();
        }

        public override void Undo(ItemUndoState state, int count)
        {
            var until = state.AdditionalWorkerState.ConstructionWorkerUntil;

            GameData.ConstructionData.RemoveConstructionWorker(until);
            User.Workers.Update();
        }
    }
}
