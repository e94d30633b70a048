/*
 * Asks the server for the newest reports of one adviser type and marks them requested in the
 * mailbox repository. ResultCached checks that mark for the adviser type; CreateCommand passes the
 * type to the nested Request through an Input, and that request sets the mark after the base has
 * taken the received messages.
 */
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Messages.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Messages.Commands
{
    /// <summary>
    /// Fetches the newest reports of one adviser, unless the mailbox already holds them.
    /// </summary>
    public class GetNewestMessagesCmd : BaseMessageWrapperCmd<GetNewestMessagesCmd.Input>
    {
        private readonly AdviserTypeId _adviserType;

        public GetNewestMessagesCmd(AdviserTypeId adviserType)
            : base("GetNewestMessages")
        {
            _adviserType = adviserType;
        }

        protected override bool ResultCached()
        {
            // The user context from ReadUserOrUseCurrent is disposed as soon as the check returns.
            using (var user = AppModel.ReadUserOrUseCurrent())
                return user.Messages.Repository.IsReportsRequested(_adviserType);
        }

        protected override MessageCmd<Input> CreateCommand()
        {
            return new Request(new Input { AdviserType = _adviserType });
        }

        public class Input
        {
            [Json("a")] public AdviserTypeId AdviserType;
        }

        private class Request : ReceiveMessagesCmd<Input>
        {
            /// <summary>
            /// Kept from the input because the nested request holds no reference to the outer
            /// command's field.
            /// </summary>
            private readonly AdviserTypeId _adviserType;

            public Request(Input input)
                : base("GetNewestMessages", input)
            {
                _adviserType = input.AdviserType;
            }

            protected override void OnOk(UserEditContext user, List<Message> result)
            {
                // This is the only place here where the mark is set, after the base handling, so a
                // request that never reaches OnOk leaves the reports unmarked.
                base.OnOk(user, result);
                user.Messages.Repository.SetReportsRequested(_adviserType);
            }
        }
    }
}
