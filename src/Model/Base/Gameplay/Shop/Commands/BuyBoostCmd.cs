using System;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
    /// <summary>
    /// Base command for buying a boost, paid either with resources or by giving up an owned black
    /// market item. Subclasses complete the input through FillInput at the start of Validate.
    /// Without BlackMarketItemId, Validate prices the boost through the shop, PreEdit subtracts
    /// that price, Edit refunds any gap to the server's price, and Undo returns the full price.
    /// With an id, PreEdit removes the owned item and keeps it in RemovedItem, and Undo adds it
    /// back. LastItemId is saved in PreEdit and restored in Undo.
    /// </summary>
    public abstract class BuyBoostCmd : UserEditCmd<BuyBoostCmd.Input, BuyBoostCmd.Output>
    {
        protected UserRef<UserBlackMarketItem> RemovedItem;
        protected BlackMarketItem Item;
        long _lastBlackMarketItemId;

        protected BuyBoostCmd(int? itemId)
        {
            EventCategory = EventCategory.Shop;
            // The input starts with ResourceBoostPercentage at -1 and the given item id; FillInput
            // fills in the rest.
            Init("BuyBoost", new Input {ResourceBoostPercentage = -1, BlackMarketItemId = itemId});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            FillInput(user, input);
            if (input.BlackMarketItemId == null)
                input.Price = user.Shop.GetInstantObjectPrice(input.TypeId, input.ObjectId);
            else
                Item = StaticData.Current.BlackMarketData.GetType(input.BlackMarketItemId.Value);
        }

        protected abstract void FillInput(UserReadContext user, Input input);

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // Saved so Undo can put the counter back.
            _lastBlackMarketItemId = user.BlackMarket.LastItemId;
            if (input.BlackMarketItemId == null)
            {
                user.Resources.Substract(input.Price);
            }
            else
            {
                // RemoveItem is passed the shop item's type Id, not an owned entry's long Id;
                // UserRef keeps the removed entry so Undo can fetch it for the user.
                RemovedItem = new UserRef<UserBlackMarketItem>(user, user.BlackMarket.RemoveItem(Item.Id));
            }
            
            // The acceleration, workers and buying refresh runs after either kind of payment, and
            // again in Undo.
            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
        }

        protected override void Edit(UserEditContext user, Input input, Output output)
        {
            // The refund applies only to resource payment, e.g. 50 held and 40 charged adds back
            // 10.
            if (input.BlackMarketItemId == null && input.Price.NotEquals(output.Price))
                user.Resources.Add(input.Price.Substract(output.Price));
        }

        protected override bool Undo(UserEditContext user, Input input)
        {
            user.BlackMarket.LastItemId = _lastBlackMarketItemId;
            if (input.BlackMarketItemId == null)
            {
                user.Resources.Add(input.Price);
            }
            else
            {
                 user.BlackMarket.AddItem(RemovedItem.Get(user));
            }

            user.ConstructionData.UpdateAcceleration(user, user.Normalization.Time);
            user.Workers.Update();
            user.Buying.Update(true, true);
            return false;
        }

        public class Input
        {
            [JsonAttribute("t")]
            public BoostTypeId TypeId;

            [JsonAttribute("i")]
            public long? ObjectId;

            [JsonAttribute("l")]
            public int? RequestedObjectLevel;

            [JsonAttribute("r")]
            public int ResourceBoostPercentage;

            [JsonAttribute("a")]
            public bool AutoRenewal;

            [JsonAttribute("b")]
            public int? BlackMarketItemId;

            [JsonAttribute("p")]
            public Resources Price;
        }

        public class Output
        {
            [JsonAttribute("r")]
            public Resources Price;

            [JsonAttribute("u")]
            public DateTime? ResourceBoostUntil;
        }
    }
}
