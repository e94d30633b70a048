/*
 * Picks an error handler for a fault and forwards each question about it to that handler: side
 * effects, message text, dialog buttons, and whether a native popup is needed. The handlers are
 * tried in array order and the first whose CanProcess accepts the fault wins; when none accepts
 * it, the fallback handler is used. The handler is resolved again on each call. Clear resets every
 * handler, including the fallback.
 */
using Assets.Model.Base.Common.Errors.Handlers;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.ViewModel.Base.Popups;

namespace Assets.Model.Base.Common.Errors
{
    public class ErrorManager
    {
        private readonly ErrorHandler _unknownErrorHandler = new UnknownErrorHandler();

        /// <summary>
        /// The order decides the winner when more than one handler accepts a fault. Connection
        /// faults are checked before HTTP status faults, and the specific logic handler is checked
        /// before the general one.
        /// </summary>
        private readonly ErrorHandler[] _handlers = new ErrorHandler[]
        {
            new ConnectionErrorHandler(),
            new ServerErrorHandler(),
            new SpecificLogicErrorHandler(),
            new LogicErrorHandler()
        };

        public void Process(FaultDto faultDto, ErrorSource source)
        {
            var errorHandler = ResolveHandler(faultDto);
            errorHandler.Process(faultDto, source);
        }

        public Network.GameServer.Utils.CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var errorHandler = ResolveHandler(faultDto);
            return errorHandler.GetMessage(faultDto, source);
        }

        public ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source, bool forceRelogin)
        {
            // Forced relogin bypasses handler resolution completely and always offers Relogin plus
            // Support.
            if (forceRelogin)
                return ErrorDialogResult.Relogin | ErrorDialogResult.Support;

            var errorHandler = ResolveHandler(faultDto);
            return errorHandler.GetButtons(faultDto, source);
        }

        public bool NeedNativePopup(FaultDto faultDto, ErrorSource source)
        {
            var errorHandler = ResolveHandler(faultDto);
            return errorHandler.NeedNativePopup(faultDto, source);
        }

        public void Clear()
        {
            _unknownErrorHandler.Clear();
            foreach (var handler in _handlers)
                handler.Clear();
        }

        private ErrorHandler ResolveHandler(FaultDto faultDto)
        {
            foreach (var handler in _handlers)
            {
                if (handler.CanProcess(faultDto))
                    return handler;
            }

            return _unknownErrorHandler;
        }
    }
}
