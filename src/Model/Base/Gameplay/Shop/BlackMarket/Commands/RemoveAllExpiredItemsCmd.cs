/*
 * Removes expired black-market items in one step, then reconciles the local list with the ids the
 * result reports. PreEdit removes the items locally and keeps them, Edit matches the two sets, and
 * Undo puts the kept items back.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using System.Collections.Generic;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Network.GameServer;
    using Json;

    public class RemoveAllExpiredItemsCmd : UserEditCmd<RemoveAllExpiredItemsCmd.Output>
    {
        private List<UserBlackMarketItem> _removeItems;

        public RemoveAllExpiredItemsCmd()
        {
            Init("BlackMarket.RemoveAllExpiredItems");
        }

        protected override void PreEdit(UserEditContext user)
        {
            _removeItems = user.BlackMarket.RemoveAllExpiredItems();
        }

        protected override void Edit(UserEditContext user, Output output)
        {
            // Ids removed in both places are dropped from the kept list, and ids removed only by
            // the result are removed locally now. Kept items that the result did not remove are
            // added back. For example, local {1,2} and result {2,3} removes 3 and restores 1.
            foreach (long removedId in output.RemovedIds)
            {
                int count = _removeItems.RemoveAll(i => i.Id == removedId);
                if (count == 0)
                    user.BlackMarket.RemoveItem(removedId);
            }

            foreach (UserBlackMarketItem i in _removeItems)
            {
                user.BlackMarket.AddItem(i);
            }
        }

        protected override bool Undo(UserEditContext user)
        {
            foreach (UserBlackMarketItem item in _removeItems)
            {
                user.BlackMarket.AddItem(item);
            }

            return false;
        }

        public class Output
        {
            [Json("i")]
            public List<long> RemovedIds;
        }
    }
}
