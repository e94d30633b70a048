/*
 * Auth-server command that sends one device auth action. Any follow-up actions in the response are
 * appended to the caller's action chain.
 */
using Assets.Model.Base.Network.AuthServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public class ProcessActionCmd : BaseAuthExtCmd<ProcessActionCmd.Input, ProcessActionCmd.Output>
    {
        private readonly AuthActionsChain _chain;
        public ProcessActionCmd(DeviceAuthAction action, AuthActionsChain chain) : base("ProcessAction",true)
        {
            _chain = chain;
            Init(new Input{Action = action});

        }
        protected override bool ProcessResponse(AuthResponseDto dto)
        {
            // A missing or empty action list leaves the chain unchanged, and the response is
            // reported as handled either way.
            if(dto.Actions == null || dto.Actions.Count == 0)
                return true;
            _chain.Extend(dto.Actions);
            return true;
        }
        public class Input
        {
            [Json("a")]
            public DeviceAuthAction Action;
        }
        public class Output
        {
            [Json("s")]
            public SequenceAction SequenceAction;
        }
    }
}
