/*
 * Asks the server for the conversation with one user and marks it requested in the mailbox
 * repository. ResultCached reads that mark for the user id; CreateCommand wraps the id in an Input
 * for the nested Request, which marks the conversation once the messages arrive.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Messages.Commands
{
    /// <summary>
    /// Fetches the conversation with one user, unless the mailbox already holds it.
    /// </summary>
    public class GetConversationCmd : BaseMessageWrapperCmd<GetConversationCmd.Input>
    {
        private readonly long _userId;

        public GetConversationCmd(long userId)
            : base("GetConversation")
        {
            _userId = userId;
        }

        protected override bool ResultCached()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
                return user.Messages.Repository.IsConversationRequested(_userId);
        }

        protected override MessageCmd<Input> CreateCommand()
        {
            return new Request(new Input { UserId = _userId });
        }

        public class Input
        {
            [Json("u")] public long UserId;
        }

        private class Request : ReceiveMessagesCmd<Input>
        {
            /// <summary>
            /// The nested request holds no reference to the outer command, so it keeps the user id
            /// from its input.
            /// </summary>
            private readonly long _userId;

            public Request(Input input)
                : base("GetConversation", input)
            {
                _userId = input.UserId;
            }

            protected override void OnOk(UserEditContext user, List<Message> result)
            {
                // The base handles the received messages first; this command sets the mark only
                // after that, so ResultCached stays false until a request reaches OnOk.
                base.OnOk(user, result);
                user.Messages.Repository.SetConversationRequested(_userId);
            }
        }
    }
}
