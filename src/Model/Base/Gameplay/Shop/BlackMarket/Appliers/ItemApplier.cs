/*
 * Base class for black-market item effects. IsApplicable picks an applier by whether its data
 * section is non-null on the item. The public Apply creates an undo state bound to the item, lets
 * the subclass fill it, and returns it. The caller hands that state back to Undo, along with the
 * count.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Appliers
{
    public abstract class ItemApplier
    {
        protected readonly UserWrapper User;
        protected readonly UserGameData GameData;

        protected static readonly ILog Log = LogManager.GetLogger(typeof(ItemApplier));

        protected ItemApplier(UserWrapper wrapper, UserGameData gameData)
        {
            User = wrapper;
            GameData = gameData.MustBeUpdatable();
        }

        public abstract bool IsApplicable(BlackMarketItem item);

        /// <summary>
        /// Subclass Undo methods read state.Item and the fields they set here, so the returned
        /// state must be kept and passed to Undo unchanged.
        /// </summary>
        public ItemUndoState Apply(BlackMarketItem item, int count)
        {
            var state = new ItemUndoState(item);

            Apply(state, item, count);
            return state;
        }

        protected abstract void Apply(ItemUndoState state, BlackMarketItem item, int count);
        public abstract void Undo(ItemUndoState state, int count);
    }
}
