/*
 * Stored character choice: one type id, copied as is on update and hashed as the id times 397.
 */
using Json;

namespace Assets.Model.Base.Gameplay.Character.Data
{
    public class UserCharacterData: IUpdatable<UserCharacterData>
    {
        [JsonAttribute("r")]
        public int TypeId;

        public void Update(UserEditContext user, UserCharacterData other)
        {
            TypeId = other.TypeId;
        }

        public int CalcHash()
        {
            return TypeId * 397;
        }
    }
}
