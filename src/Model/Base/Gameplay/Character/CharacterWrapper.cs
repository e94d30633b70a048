/*
 * Editable character layer that sets the character type id and does nothing when the user has no
 * character record.
 */
using Assets.Model.Base.Gameplay.Users;

namespace Assets.Model.Base.Gameplay.Character
{
    public class CharacterWrapper : CharacterWrapperReadOnly
    {

        public CharacterWrapper(User user): base(user)
        {
            
        }

        public void SetCharacterId(int id)
        {
            if (!HasData)
            {
                return;
            }

            Character.TypeId = id;
        }
    }
}
