/*
 * Command that changes the user's character type, charging the character's price if it has one and
 * using up a character-select item. Validate checks the static data, the current character, the
 * price and the item, and keeps the CharacterInfo it looked up. PreEdit applies the change on the
 * client and remembers the previous id and the removed item. Undo reverses each step in turn. The
 * user note is set to the chosen id on edit and on a full refresh, and back to the old id on undo.
 */
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Model.Base.Gameplay.Character.Commands
{
    public class SetRaceAndGenderCmd : UserEditCmd<int, Void>
    {
        /// <summary>
        /// These fields are filled by Validate and PreEdit and read by Undo, so Undo depends on
        /// both having run on this instance.
        /// </summary>
        private int _previousCharacterId;
        private CharacterInfo _characterInfo;
        private UserBlackMarketItem _removedItem;

        public SetRaceAndGenderCmd(int characterId)
        {
            Init("SetRaceAndGender", characterId);
        }

        protected override void Validate(UserReadContext user, int input)
        {
            if (StaticData.Current.CharacterData == null)
            {
                throw new ClientLogicException("Static character data is null");
            }
            if (!user.Character.HasData)
            {
                throw new ClientLogicException("User has no character");
            }
            _characterInfo = StaticData.Current.CharacterData.Get(input);
            if (_characterInfo == null)
            {
                throw new ClientLogicException("Character with given type id does not exist!");
            }
            if (_characterInfo.Price != null)
            {
                // A null Price skips both this check and the charge in PreEdit.
                if(!user.Resources.IsEnough(_characterInfo.Price))
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }

            if (!user.BlackMarket.HasItems((int)BlackMarketItemId.ItemSelectCharacter))
            {
                throw new ClientLogicException(ErrorCode.Sector_NoItemToSelectCharacter,
                    "User doesn't have item to change character");
            }
        }

        protected override void PreEdit(UserEditContext user, int input)
        {
            // Read before SetCharacterId so that Undo can restore it.
            _previousCharacterId = user.Character.CharacterTypeId;
            if (_characterInfo.Price != null)
            {
                user.Resources.Substract(_characterInfo.Price);
            }

            // The removed item object is kept so that Undo can add the same one back.
            _removedItem = user.BlackMarket.RemoveItem((int)BlackMarketItemId.ItemSelectCharacter);
            user.Character.SetCharacterId(input);
            UpdateNote(user, input);
            user.Character.OnCharacterChanged.Enqueue();
        }

        protected override void Edit(UserEditContext user, int input, Void output)
        {
            // The avatar-change notification is sent only in this step, not in PreEdit or Undo.
            user.Notifications.AvatarChanged();
        }

        protected override void EditOnFullUserRefresh(UserEditContext user, int input, Void output)
        {
            UpdateNote(user, input);
        }

        protected override bool Undo(UserEditContext user, int input)
        {
            if (_characterInfo.Price != null)
            {
                user.Resources.Add(_characterInfo.Price);
            }

            user.BlackMarket.AddItem(_removedItem);
            user.Character.SetCharacterId(_previousCharacterId);
            // The note is set back to the previous id so it matches the restored character.
            UpdateNote(user, _previousCharacterId);
            user.Character.OnCharacterChanged.Enqueue();
            return false;
        }

        private static void UpdateNote(UserReadContext user, int characterTypeId)
        {
            AppModel.UserNotes.Update(user.Id, characterTypeId);
        }
    }
}
