using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Messages.Commands
{
    /// <summary>
    /// Blocks mail from a user; the local black list changes once the server agrees.
    /// </summary>
    public class MessageBlackListAddCmd : MessageCmd<long>
    {
        private readonly long _userId;

        public MessageBlackListAddCmd(long userId)
        {
            _userId = userId;
            Init("MessageBlackListAdd", userId);
        }

        protected override void OnOk(UserEditContext user, List<Message> result)
        {
            user.Messages.AddToBlackList(_userId);
        }
    }
}
