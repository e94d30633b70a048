/*
 * Buys a sector skin for resources. Validate looks the skin up in static data by the input id. It
 * rejects the skin when already owned, out of sale or expired, above the user's level, or
 * unaffordable. PreEdit records the id as purchased, creating the skin data if it is absent,
 * charges the price and queues the skin-changed event. The price charged and the notification come
 * from the skin type object passed to the constructor. Undo removes the id, refunds that price and
 * queues the event again.
 */
namespace Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands
{
    using Assets.Model.Base.Common.Analytics;
    using Assets.Model.Base.Common.Errors;
    using Assets.Model.Base.Gameplay.SectorScene;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Users;
    using Assets.Model.Base.Network.GameServer;
    using System.Collections.Generic;
    using System.Linq;


    public class BuySectorSkinCmd : UserEditCmd<int, Void>
    {
        private readonly SectorSkinType _type;

        public BuySectorSkinCmd(SectorSkinType type)
        {
            _type = type;
            EventCategory = EventCategory.Shop;
            Init("BuyCitySkin", type.Id);
        }

        protected override void Validate(UserReadContext user, int input)
        {
            // Static lookup by the input id; SingleOrDefault throws if the id appears twice.
            SectorSkinType type = StaticData.Current.SectorSkinTypes.SingleOrDefault(st => st.Id == input);
            if (type == null)
                throw new ClientLogicException(ErrorCode.CitySkin_NotFound, "Скин сектора не найден.");

            // Missing skin data or a missing id list means nothing has been bought yet, so this
            // check passes.
            if (user.Sector.SkinData != null && user.Sector.SkinData.PurchasedSkinTypeIds != null
                && user.Sector.SkinData.PurchasedSkinTypeIds.Count(skinTypeId => skinTypeId == input) != 0)
            {
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, "Ты уже купил этот скин.");
            }

            // Expiry is measured against server time, so a skin whose DateExpires has passed is
            // refused even when its status still allows sale.
            if (type.Status == SectorSkinState.OutOfStock || type.Status == SectorSkinState.PostStock || type.DateExpires < AppModel.ServerTime.UtcNow)
                throw new ClientLogicException(ErrorCode.CitySkin_Expired, "Акция закончилась и этот скин больше не продается.");

            if (type.RequiredLevel > user.Experience.Level)
                throw new ClientLogicException(ErrorCode.CitySkin_AlreadyPurchased, string.Format("Для покупки этого скина необходимо достигнуть {0} уровня.", type.RequiredLevel));

            if (!user.Resources.IsEnough(type.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to buy skin");
        }

        protected override void PreEdit(UserEditContext user, int typeId)
        {
            // On the first purchase the skin data is created with an empty list, so the Add below
            // has a target.
            if (user.Sector.SkinData == null)
                user.Sector.SkinData = new UserCitySkinData { PurchasedSkinTypeIds = new List<int>() };
            user.Sector.SkinData.PurchasedSkinTypeIds.Add(typeId);

            user.Resources.Substract(_type.Price);
            user.Sector.OnSkinChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, int input, Void output)
        {
            Notify(user);
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, int input, Void output)
        {
            Notify(user);
        }

        protected override bool Undo(UserEditContext user, int typeId)
        {
            // Removes the id that PreEdit added, then refunds the same price.
            user.Sector.SkinData.PurchasedSkinTypeIds.Remove(typeId);
            user.Resources.Add(_type.Price);
            user.Sector.OnSkinChanged.Enqueue();

            return false;
        }
        
        private void Notify(UserEditContext user)
        {
            user.Notifications.BlackMarketSkinActivated(_type);
        }
    }
}
