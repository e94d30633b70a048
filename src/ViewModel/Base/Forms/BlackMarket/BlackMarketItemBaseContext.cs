/*
 * Drives one black market item cell: name, stock, ownership and price, plus buy, buy-and-use and
 * use actions. Set copies a Parameters object into protected fields, reads the item's price from
 * the user's shop and pushes it into the shared ItemPrice context. Subclasses call SetAmount for
 * stock and CheckDiscountAndGetActualPrice for discounts; an active discount turns on
 * normalization updates, and RefreshOnNormalized clears the discount flag once its expiration time
 * passes. Purchases go through OpenBuyingConfirmationPopup, which either runs the callback
 * straight away or asks for confirmation first, and the public On… handlers call the overridable
 * Buy/Use hooks.
 */
using System;
using System.Linq;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;

namespace Assets.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketItemBaseContext : RefreshableContext, ISettableContext<BlackMarketItemBaseContext.Parameters>
    {
        public class Parameters
        {
            public int Count;
            public bool IsOwnItem;
            public bool IsExpirable;
            public int? ExpiredItemCount;
            public long? UserItemId;
            public BlackMarketItem Item;
            public DateTime? TimeAdded;
            public Action ApplyCallback;
            public SceneObjectType Type;
            public bool Enabled;
            public string Description;
            public int Index;
            public Action<UserReadContext> OnCancelDeal;
            public event Action OnRechargeFinished;

            private int? _id;
            
            public Parameters(int count)
            {
                Count = count;
            }

            /// <summary>
            /// A count of 0.
            /// </summary>
            public Parameters()
            {
            }
            
            /// <summary>
            /// Reads Item.Id once and caches it, or -1 when Item is null; an explicit assignment
            /// overrides the cache, and later changes to Item are not picked up after the first
            /// read.
            /// </summary>
            public int ItemId
            {
                get
                {
                    if (!_id.HasValue)
                        _id = Item == null ? -1 : Item.Id;
                    return _id.Value;
                }
                set
                {
                    _id = value;
                }
            }
        }

        public readonly BoolProperty IsOwnItem = new BoolProperty();

        public readonly BoolProperty IsExpirable = new BoolProperty();
        
        public readonly BoolProperty StorageVisibility = new BoolProperty();
        public readonly BoolProperty StorageUseButtonVisibility = new BoolProperty(true);

        public readonly StringProperty Name = new StringProperty();
        
        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();

        public readonly IntProperty Amount = new IntProperty();

        protected BlackMarketItem BaseItem;
        protected Resources BaseItemPrice;
        
        protected int Count;

        protected BlackMarketItemHelper.ItemType? ItemKindId;

        protected bool HasInStock;

        protected long? UserItemId;
        
        protected DateTime? TimeAdded;
        protected int? ExpiredQuantity;

        protected Action OnApplyCallback;

        protected Resources OriginalPrice;
        protected int ItemId;

        public BlackMarketItemBaseContext()
        {
        }

        /// <summary>
        /// Parameters must be fully filled before this call, because the price lookup and the price
        /// context both use BaseItem and IsOwnItem as set here.
        /// </summary>
        public virtual void Set(Parameters value)
        {
            OnApplyCallback = value.ApplyCallback;
            ExpiredQuantity = value.ExpiredItemCount;
            TimeAdded = value.TimeAdded;
            UserItemId = value.UserItemId;

            Count = value.Count;
            
            BaseItem = value.Item;
            ItemKindId = BlackMarketItemHelper.GetItemType(value.Item);

            IsOwnItem.Set(value.IsOwnItem);
            IsExpirable.Set(value.IsExpirable);
            ItemId = value.ItemId;
            // The user read context is held only for the price lookup and disposed right after.
            using (var user =AppModel.ReadUserOrUseCurrent())
            {
                BaseItemPrice = user.Shop.GetBlackMarketItemPrice(BaseItem);
            }

            // For own items the price context hides the price, so only unowned items show it.
            ItemPrice.Set(BaseItemPrice, IsOwnItem);
            MarkAsDirty();
        }
        
        /// <summary>
        /// Stock counts as present only for amount above zero; 0 or a negative amount hides the
        /// storage block.
        /// </summary>
        protected void SetAmount(int amount)
        {
            HasInStock = amount > 0;
            StorageVisibility.Set(HasInStock);
            Amount.Set(amount);
        }

        private DateTime? _discountExpirationTime;

        protected void CheckDiscountAndGetActualPrice(UserReadContext user, StaticDiscountTypeId type,
            Resources price = null, int? troopId = null)
        {
            var amountDiscount = user.GlobalEvents.StaticDiscounts.Get(type);
            // The discount badge is shown only when an active discount of this type exists and the
            // item is not owned.
            ItemPrice.HasDiscount.Set(amountDiscount != null && !IsOwnItem);
            if (amountDiscount == null)
                return;

            var basePrice = new Resources();
            
            // Troop prices are passed in already discounted, so the original price comes from the
            // troop type's static price or, failing that, is rebuilt from the gold price treating
            // the discount value as a percentage off. Example: 80 gold at 20 gives 80*100/80 =
            // 100; 1 gold at 60 gives 2.5, which ToEven rounds to 2.
            if (troopId.HasValue && price != null)
            {
                basePrice = price;
                var troopType = StaticData.Current.BlackMarketData.TroopTypes.FirstOrDefault(t =>
                    (int) t.TroopsTypeId == troopId.Value);
                OriginalPrice = troopType != null
                    ? troopType.Price
                    : Resources.FromGoldMoney(
                        Math.Round(
                            (price.GoldMoney * 100d) / (100d - amountDiscount.Value), MidpointRounding.ToEven));
            }
            else if (BaseItem.OriginalPrice != null)
            {
                // Non-troop items keep their undiscounted price in the item data; without one
                // there is nothing to compare, so the method returns with only the badge state
                // set.
                OriginalPrice = BaseItem.OriginalPrice;
                basePrice = BaseItemPrice;
            }
            else
                return;
            
            // Sets the current price and the struck-through original price together; the old price
            // is read in the current price's resource type.
            ItemPrice.Set(basePrice, IsOwnItem, OriginalPrice);
            
            if (!ItemPrice.HasDiscount) 
                return;

            // Remembers when the discount ends and subscribes to normalization ticks so
            // RefreshOnNormalized can remove the badge on time.
            _discountExpirationTime = amountDiscount.ExpirationTime;
            Subscriber.EnableOnNormalized(user);
        }

        /// <summary>
        /// Runs on every normalization tick while subscribed; with no tracked expiration it simply
        /// unsubscribes.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_discountExpirationTime == null)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            // Keeps waiting while any time remains; at zero or below the discount is treated as
            // expired.
            var remainingTime = _discountExpirationTime - user.Normalization.Time;
            if (remainingTime.Value.TotalSeconds > 0)
                return;
            
            Subscriber.DisableOnNormalized();
            _discountExpirationTime = null;
            // Only the badge is cleared; the prices shown stay as they were until the next Set or
            // discount check.
            ItemPrice.HasDiscount.Set(false);
        }
        
        protected virtual void BuyItem()
        {
            
        }
        
        protected virtual void BuyAndUseItem()
        {
            
        }

        protected virtual void UseItem()
        {
            
        }
        
        /// <summary>
        /// Does nothing when no item has been set.
        /// </summary>
        protected void OpenBuyingConfirmationPopup(Action callBack)
        {
            if (BaseItem == null)
                return;
            
            // Black crystal purchases skip the confirmation popup: the displayed price is checked
            // with CheckPrice and the callback runs only if that check passes.
            if (BaseItemPrice.BlackCrystals > 0)
            {
                var canMakeThisPurchase = BlackMarketItemHelper.CheckPrice(ResourceTypeId.BlackCrystals,
                    ItemPrice.Price);
                if (!canMakeThisPurchase)
                    return;

                callBack?.Invoke();
            }
            else
            {
                // Other currencies close every open popup first, then open a purchase confirmation
                // that runs the callback if confirmed.
                AppViewModel.Popups.CloseAllPopups();

                AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                    PurchaseConfirmationContext.State.MakePurchaseConfirmation(
                        BaseItemPrice, callBack));
            }
        }

        public void OnBuy()
        {
            // The effect prolongation popup is closed before the purchase hook runs, for both buy
            // actions.
            AppViewModel.Popups.Close(PopupType.EffectProlongationPopup);
            BuyItem();
        }

        public void OnBuyAndUse()
        {
            AppViewModel.Popups.Close(PopupType.EffectProlongationPopup);
            BuyAndUseItem();
        }

        public void OnUse()
        {
            UseItem();
        }
    }
}
