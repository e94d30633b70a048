/*
 * Changes the sector's avatar to a numbered avatar from static data. It is paid for either by
 * spending an owned black market item or by paying that item's price in resources. Validate checks
 * the id and the means of payment and stores the price. PreEdit applies the change locally and
 * saves what Undo needs to restore the old avatar and refund the item or the resources. Both the
 * local change and the undo update the user notes entry and raise OnUserInfoChanged.
 */
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;


namespace Assets.Model.Base.Gameplay.SectorScene
{
    public class SetAvatarCmd : UserEditCmd<SetAvatarCmd.Input, Void>
    {
        /// <summary>
        /// Undo state: _price is set in Validate and reused by PreEdit and Undo, and the other two
        /// fields are set in PreEdit, so all of these steps must run on the same instance.
        /// </summary>
        string _prevAvatar;
        Resources _price;
        UserBlackMarketItem _removedItem;

        public SetAvatarCmd(string avatar, bool buyItem = false)
        {
            EventCategory = EventCategory.Profile;
            Init("SetAvatar", new Input { AvatarId = avatar, BuyBlackMarketItem = buyItem});
        }

        protected override void Validate(UserReadContext user, Input input)
        {
            // The id arrives as a string but must parse as an int equal to some avatar's Index;
            // "7" passes only if an avatar with Index 7 exists.
            int avatarId;
            if (!int.TryParse(input.AvatarId, out avatarId))
                throw new ClientLogicException(ErrorCode.Sector_InvalidAvatarId, "Invalid avatar");

            var avatars = StaticData.Current.AvatarInfosData;
            if (avatars == null)
                throw new ClientLogicException("Avatars static data is empty!");
            if (avatars.All(x => x.Index != avatarId))
                throw new ClientLogicException(ErrorCode.Sector_InvalidAvatarId, "Invalid avatar");

            // Without buying, the user must own an ItemSetAvatar item; a null BoughtItems list
            // counts as not owning it.
            if (!input.BuyBlackMarketItem)
            {
                if (user.BlackMarket.BoughtItems?.FirstOrDefault(item => item.TypeId == BlackMarketItemId.ItemSetAvatar) == null)
                    throw new ClientLogicException(ErrorCode.Sector_NoItemToRenameSector,
                        "User dont have item to rename sector");
            }
            else
            {
                _price = user.Shop.GetBlackMarketItemPrice((int)BlackMarketItemId.ItemSetAvatar);
                if (!user.Resources.IsEnough(_price))
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
            }
        }

        protected override void PreEdit(UserEditContext user, Input input)
        {
            // The old avatar is saved before the sector is changed, so Undo can restore it.
            _prevAvatar = user.Sector.Avatar;
            if (!input.BuyBlackMarketItem)
                _removedItem = user.BlackMarket.RemoveItem((int)BlackMarketItemId.ItemSetAvatar);
            else
                user.Resources.Substract(_price);
            user.Sector.Avatar = input.AvatarId;
            UpdateNote(user, input.AvatarId);

            user.Sector.OnUserInfoChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, Input input, Void output)
        {
            user.Notifications.AvatarChanged();
        }

        /// <summary>
        /// After a full refresh, only the notes entry is rebuilt from the input avatar.
        /// </summary>
        protected override void EditOnFullUserRefresh(UserEditContext user, Input input, Void output)
        {
            UpdateNote(user, input.AvatarId);
        }

        /// <summary>
        /// Mirrors PreEdit: returns the removed item or refunds the price, then restores the avatar
        /// and its notes entry.
        /// </summary>
        protected override bool Undo(UserEditContext user, Input input)
        {
            if (!input.BuyBlackMarketItem)
                user.BlackMarket.AddItem(_removedItem);
            else
                user.Resources.Add(_price);
            user.Sector.Avatar = _prevAvatar;
            UpdateNote(user, _prevAvatar);
            user.Sector.OnUserInfoChanged.Enqueue();
            return false;
        }

        /// <summary>
        /// Keeps the cached note in line with the sector's current name.
        /// </summary>
        static void UpdateNote(UserReadContext user, string avatar)
        {
            AppModel.UserNotes.Update(user.Id, user.Sector.Name, avatar);
        }

        public class Input
        {
            [Json("a")]
            public string AvatarId;
            [Json("b")]
            public bool BuyBlackMarketItem;
        }
    }
}
