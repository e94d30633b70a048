using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Messages.Commands
{
    /// <summary>
    /// Lets a blocked user mail again; the local black list changes once the server agrees.
    /// </summary>
    public class MessageBlackListRemoveCmd : MessageCmd<long>
    {
        private readonly long _userId;

        public MessageBlackListRemoveCmd(long userId)
        {
            _userId = userId;
            Init("MessageBlackListRemove", userId);
        }

        protected override void OnOk(UserEditContext user, List<Message> result)
        {
            user.Messages.RemoveFromBlackList(_userId);
        }
    }
}
