/*
 * Read-only view over the user's character record in the game data, plus the static list of
 * selectable characters. HasData tells whether the record exists, and CharacterTypeId depends on
 * it. OnCharacterChanged is queued by the command that changes the character, not by this class.
 */
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Character.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Character
{
    public abstract class CharacterWrapperReadOnly
    {
        protected UserGameData GameData;
        public UserEvent OnCharacterChanged = new UserEvent("CharacterWrapper.OnChanged");

        public CharacterWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }
        /// <summary>
        /// The setter replaces the whole record in the game data rather than editing its fields.
        /// </summary>
        protected UserCharacterData Character
        {
            get
            {
                return GameData.CharacterData;
            }
            set
            {
                GameData.CharacterData = value;
            }
        }
        /// <summary>
        /// The characters a player can choose from (static data).
        /// </summary>
        public StaticCharacterData CharacterData
        {
            get { return StaticData.Current.CharacterData; }
        }
        public bool HasData
        {
            get
            {
                return Character != null;
            }
        }
        public int CharacterTypeId
        {
            get
            {
                // Without a character record the type id reads as -1.
                if (!HasData)
                {
                    return -1;
                }
                return Character.TypeId;
            }
        }
    }
}
