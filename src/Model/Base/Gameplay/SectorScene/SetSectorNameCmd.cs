/*
 * Renames the sector, paid for by an owned rename item or by its black market price. Validate
 * checks the payment and then the name. PreEdit takes the payment, saves the old name and shows a
 * localized placeholder in both the sector and the user notes entry. Undo refunds the payment and
 * restores the old name; this class never writes the requested name into the sector itself.
 */
using System;
using System.Linq;
using Json;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Network.GameServer;
using Void = Assets.Model.Base.Network.GameServer.Void;


namespace Assets.Model.Base.Gameplay.SectorScene
{
    public class SetSectorNameCmd : UserEditCmd<SetSectorNameCmd.Input, Void>
    {
        /// <summary>
        /// _price comes from Validate and the other two fields from PreEdit; Undo needs all of them
        /// from the same run.
        /// </summary>
        string _oldName;
        Resources _price;
        UserBlackMarketItem _removedItem;

        public SetSectorNameCmd(string name, bool buyItem = false)
        {
            EventCategory = EventCategory.Profile;
            Init("SetSectorNameForItem", new Input() { Name = name, BuyBlackMarketItem = buyItem});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            var newName = input.Name;
            var buyItem = input.BuyBlackMarketItem;

            // Payment is checked before the name, so a user without the item gets that error even
            // when the name is also bad.
            if (!buyItem)
            {
                if (user.BlackMarket.BoughtItems?.FirstOrDefault(item => item.TypeId == BlackMarketItemId.ItemRenameSector) == null)
                    throw new ClientLogicException(ErrorCode.Sector_NoItemToRenameSector, "User dont have item to rename sector");
            }
            else
            {
                _price = user.Shop.GetBlackMarketItemPrice((int)BlackMarketItemId.ItemRenameSector);
                if (!user.Resources.IsEnough(_price))
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
            }

            // A name must be 1 to 15 characters with no '#' or '№': 15 letters pass and 16 fail,
            // and a null or empty name fails first.
            if (string.IsNullOrEmpty(newName))
                    throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");

            if (newName.Length > 15)
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");

            if (newName.Contains("#") || newName.Contains("№"))
                throw new ClientLogicException(ErrorCode.Sector_InvalidName, "Invalid sector name");
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            if (!input.BuyBlackMarketItem)
                _removedItem = user.BlackMarket.RemoveItem((int)BlackMarketItemId.ItemRenameSector);
            else
                user.Resources.Substract(_price);

            _oldName = user.Sector.Name;

            // Until the rename settles, the sector and the notes show the localized placeholder
            // rather than the requested name.
            var tempName = Localizer.Instance.Localize("userInfo-updatingNick");

            user.Sector.Name = tempName;
            AppModel.UserNotes.Update(user.Id, tempName, user.Sector.Avatar);
        }

        /// <summary>
        /// Returns the item or the price, then restores the old name in the sector and the notes.
        /// </summary>
        protected override bool Undo(UserEditContext user, Input input)
        {
            if (!input.BuyBlackMarketItem)
                user.BlackMarket.AddItem(_removedItem);
            else
                user.Resources.Add(_price);
            user.Sector.Name = _oldName;
            AppModel.UserNotes.Update(user.Id, _oldName, user.Sector.Avatar);
            return false;
        }

        public class Input
        {
            [Json("n")]
            public string Name;
            [Json("b")]
            public bool BuyBlackMarketItem;
        }
    }
}
