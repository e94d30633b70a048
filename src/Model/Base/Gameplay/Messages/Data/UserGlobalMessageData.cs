using System.Collections.Generic;

namespace Assets.Model.Base.Gameplay.Messages.Data
{
    /// <summary>
    /// Which news items the player has not read yet, as the user data carries it (key "gm").
    /// </summary>
    public class UserGlobalMessageData : IUpdatable<UserGlobalMessageData>
    {
        [Json("u")] public List<int> UnreadMessageIds = new List<int>();

        public void Update(UserEditContext user, UserGlobalMessageData other)
        {
            UnreadMessageIds = other.UnreadMessageIds ?? new List<int>();
            user.Messages.OnMessagesChanged.Enqueue();
        }

        public int CalcHash()
        {
            return UnreadMessageIds.CalcHash();
        }
    }
}
