/*
 * One black market entry owned by a user: its own long id, the shop type id, when it was added,
 * and the bought and expirable flags. As an IUpdatable, Update overwrites every serialized field
 * from a newer copy, and CalcHash folds those same fields into one int. The explicit cast to
 * BlackMarketItem looks up the shop type in the current static data.
 */
using System;
using Assets.Model.Base.Gameplay.Static;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Data
{
    public class UserBlackMarketItem : IUpdatable<UserBlackMarketItem>
    {
        [JsonAttribute("d")]
        public long Id;

        [JsonAttribute("i")]
        public BlackMarketItemId TypeId;

        [JsonAttribute("t")]
        public DateTime? TimeAdded;

        [JsonAttribute("p")]
        public bool IsBought;

        [JsonAttribute("e")]
        public bool IsExpirable;

        /// <summary>
        /// The items this entry holds: one, each bought item being an entry of its own.
        /// </summary>
        public int Count
        {
            get { return 1; }
        }

        public UserBlackMarketItem(long id, int typeId, bool isBought)
        {
            Id = id;
            // The int type id is cast straight to the BlackMarketItemId enum without a range
            // check.
            TypeId = (BlackMarketItemId)typeId;
            // Stamped with server time while AppModel is active, otherwise with the local UTC
            // clock; IsExpirable keeps its default of false.
            TimeAdded = AppModel.IsActive ? AppModel.ServerTime.UtcNow : DateTime.UtcNow;
            IsBought = isBought;
        }

        public void Update(UserEditContext user, UserBlackMarketItem other)
        {
            Id = other.Id;
            TypeId = other.TypeId;
            TimeAdded = other.TimeAdded;
            IsBought = other.IsBought;
            IsExpirable = other.IsExpirable;
        }

        public int CalcHash()
        {
            // Each field is folded in by multiplying by 397 and then xoring.
            var hash = Id.GetHashCode();
            hash = (hash * 397) ^ TypeId.GetHashCode();
            hash = (hash * 397) ^ IsBought.GetHashCode();
            hash = (hash * 397) ^ IsExpirable.GetHashCode();
            // A null TimeAdded contributes 0.
            hash = (hash * 397) ^ (TimeAdded == null ? 0 : TimeAdded.GetHashCode());
            return hash;
        }

        /// <summary>
        /// The item's shop type in the static data, null for a type id it does not hold.
        /// </summary>
        public static explicit operator BlackMarketItem(UserBlackMarketItem item)
        {
            return StaticData.Current.BlackMarketData.GetType((int)item.TypeId);
        }
    }
}
