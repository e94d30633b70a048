/*
 * Wraps an auth-server request so it runs as one command with one set of notifications. Execute
 * builds a fresh inner request from the stored input, lets AppModel.Auth fill its DTO, and runs
 * it. If the response yields an auth actions chain, the chain runs; when it produced results, the
 * request is sent again carrying them. This repeats until a response needs no chain or the chain
 * produces nothing. FinishCommand then maps the final response to Dto and FaultDto, calls OnOk or
 * OnError, and fires the notifier.
 */
using System.Collections.Generic;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.AuthServer.Dto;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Gameplay.Login.Commands
{
    public abstract class BaseAuthExtCmd<TIn, TOut> : WrapperCmd<TOut> where TIn : class where TOut : class
    {
        private readonly string _commandName;
        private readonly bool _allowErrorPopup;
        private AuthExtCmd<TIn, TOut> _cmd;
        /// <summary>
        /// Set by Init from the derived constructor. Execute must run after Init, since every
        /// attempt, including repeats, reuses this input.
        /// </summary>
        private TIn _input;

        protected BaseAuthExtCmd(string commandName, bool allowErrorPopup) : base(commandName)
        {
            _commandName = commandName;
            _allowErrorPopup = allowErrorPopup;
        }

        /// <summary>
        /// Null until Execute has built the first inner command; after a repeat they refer to the
        /// latest one.
        /// </summary>
        public AuthExtRequest<TIn> Request { get { return _cmd == null ? null : _cmd.Request; } }
        public AuthExtResponse<TOut> Response { get { return _cmd == null ? null : _cmd.Response; } }

        protected void Init(TIn input)
        {
            _input = input;
        }

        public override void Execute()
        {
            // OnStarting fires once; repeated requests through Start do not fire it again.
            Notifier.OnStarting();
            Start(null);
        }

        private void Start(List<DeviceAuthActionResult> results)
        {
            _cmd = new RealCmd(_commandName, _input);
            // results is null on the first attempt and holds the chain's results on each repeat.
            AppModel.Auth.InitRequestDto(_cmd.Request.Dto, results);

            // When false, the inner command is told not to show its own error popup.
            if (!_allowErrorPopup)
                _cmd.DisableErrorPopup();

            _cmd.SwitchNotifierToSyncMode()
                .IfOk(cmd =>
                      {
                          var authExtCmd = (AuthExtCmd<TIn, TOut>)cmd;
                          // A false result means a chain was started, and the chain finishes the
                          // command itself through ChainFinished.
                          if (ProcessResponse(authExtCmd.Response.Dto))
                              FinishCommand(null);
                      })
                .IfError(cmd =>
                         {
                             // Errors go straight to FinishCommand, which reads the response's
                             // FaultDto.
                             FinishCommand(null);
                         })
                .Execute();
        }

        protected virtual bool ProcessResponse(AuthResponseDto dto)
        {
            var chain = AppModel.Auth.ProcessResponseDto(dto);
            if (chain == null)
                return true;

            // Both outcomes go to ChainFinished, which tells them apart through chain.Results and
            // chain.IsBreak.
            chain.SetOnOk(ChainFinished)
                 .SetOnBreak(ChainFinished)
                 .Next(null);

            return false;
        }

        private void ChainFinished(AuthActionsChain chain)
        {
            // A chain that produced results triggers a new request carrying them. An empty chain
            // ends the command, whether it broke or not.
            if (chain.Results.Count > 0)
            {
                Start(chain.Results);
            }
            else
            {
                FinishCommand(chain);
            }
        }

        private void FinishCommand(AuthActionsChain chain)
        {
            Dto = _cmd.Response.Value;
            FaultDto = _cmd.Response.FaultDto;

            // A broken chain is reported as an error with code 0, even if the response itself
            // succeeded.
            if (chain != null && chain.IsBreak)
            {
                FaultDto = new FaultDto {Code = 0};
                Notifier.OnError();
            }
            else if (FaultDto == null)
            {
                // A response without a FaultDto can still hold a Fail in its DTO. Its code and
                // message become a FaultDto, so OnError and listeners see one error shape.
                if (_cmd.Response.Dto.Fail == null)
                {
                    OnOk(_cmd.Request.Value, _cmd.Response.Value);
                    Notifier.OnOk();
                }
                else
                {
                    FaultDto = new FaultDto {Code = _cmd.Response.Dto.Fail.Code, Message = _cmd.Response.Dto.Fail.Message};
                    OnError(FaultDto);
                    Notifier.OnError();
                }
            }
            else
            {
                OnError(FaultDto);
                Notifier.OnError();
            }

            Notifier.OnFinished();
        }

        /// <summary>
        /// Hooks for derived commands. OnOk runs before Notifier.OnOk, so listeners already see its
        /// effects.
        /// </summary>
        protected virtual void OnOk(TIn input, TOut output) { }
        protected virtual void OnError(FaultDto faultDto) { }

        #region Nested types

        private class RealCmd : AuthExtCmd<TIn, TOut>
        {
            public RealCmd(string methodName, TIn input)
            {
                Init(methodName, input);
            }
        }

        #endregion
    }
}
