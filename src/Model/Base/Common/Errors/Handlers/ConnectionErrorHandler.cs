/*
 * Recognizes network-level failures in a fault's exception and reports them to the user and the
 * log service. A fault counts as a connection error when it is a WebException that wraps a
 * SocketException, or whose Status is in a fixed list. An unreachable network or a failed name
 * resolution is singled out: it gets a short message, only a Retry button, and a native popup.
 * Other connection errors get text and buttons chosen by the error source, plus a diagnostic line.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Logging.NetworkErrors;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.LogServer;
using Assets.ViewModel.Base.Popups;

namespace Assets.Model.Base.Common.Errors.Handlers
{
    public class ConnectionErrorHandler : ErrorHandler
    {
        /// <summary>
        /// WebException statuses treated as connection failures. ProtocolError is not in the list,
        /// so an HTTP error response is not claimed here unless a SocketException is its inner
        /// exception.
        /// </summary>
        private static readonly WebExceptionStatus[] ConnectionStatuses = new WebExceptionStatus[]
        {
            WebExceptionStatus.ConnectFailure,
            WebExceptionStatus.PipelineFailure,
            WebExceptionStatus.ProxyNameResolutionFailure,
            WebExceptionStatus.KeepAliveFailure,
            WebExceptionStatus.NameResolutionFailure,
            WebExceptionStatus.ConnectionClosed,
            WebExceptionStatus.RequestCanceled,
            WebExceptionStatus.SendFailure,
            WebExceptionStatus.Timeout,
            WebExceptionStatus.Pending,
            WebExceptionStatus.ReceiveFailure
        };

        public static bool IsConnectionError(System.Exception exception)
        {
            int code;
            // The socket code is not needed here; any WebException wrapping a SocketException
            // qualifies, whatever its code.
            return IsSocketError(exception, out code) || IsWebError(exception, ConnectionStatuses);
        }

        public override bool CanProcess(FaultDto faultDto)
        {
            return IsConnectionError(faultDto.Exception);
        }

        public override void Process(FaultDto faultDto, ErrorSource source)
        {
            LogServiceSettings logServiceSettings = AppModel.Settings.LogService;
            // Logging happens only when log-service settings exist, are enabled, and the fault
            // carries a LogResult.
            if (logServiceSettings != null && logServiceSettings.IsEnabled && faultDto.LogResult != null)
            {
                AppModel.LogService.LogStartNetworkUnreachable();
                new LogNetworkErrorCmd(faultDto.LogResult).Execute();
            }
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            int socketErrorCode;
            bool isSocketError = IsSocketError(faultDto.Exception, out socketErrorCode);

            // The same test as IsNetworkUnreachable, repeated inline so that socketErrorCode stays
            // available for the diagnostic line below.
            if ((isSocketError && socketErrorCode == (int)SocketError.NetworkUnreachable) ||
                IsWebError(faultDto.Exception, WebExceptionStatus.NameResolutionFailure))
            {
                return new CmdErrorMessage
                {
                    MainMessage = Localizer.Instance.Localize("model-logic-errorManager-networkError"),
                    ErrorMessageType = ErrorType.Connection
                };
            }

            var message = new CmdErrorMessage();
            switch (source)
            {
                case ErrorSource.Auth:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringAuthentication");
                    message.Caption = Localizer.Instance.Localize("model-logic-errorManager-socketError-caption");
                    break;
                case ErrorSource.SignIn:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringSingIn");
                    message.Caption = Localizer.Instance.Localize("model-logic-errorManager-socketError-caption");
                    break;
                case ErrorSource.AutoRefresh:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringAutorefresh");
                    message.Caption = Localizer.Instance.Localize("model-logic-errorManager-socketError-caption");
                    break;
                default:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-socketErrorDuringGameCommandExecution");
                    message.Caption = Localizer.Instance.Localize("model-logic-errorManager-socketError-caption");
                    break;
            }
            message.StepsMessage = GetSteps(StepsTypeId.StepsC);
            message.ExceptionMessage =
                string.Format("[{0}] ", source) + GetExceptionMessage(faultDto) +
                string.Format(" Code: {0}", socketErrorCode) + System.Environment.NewLine + GetUserInfo();
            message.ErrorMessageType = ErrorType.Connection;
            return message;
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            // An unreachable network overrides the per-source buttons and offers only Retry.
            if (IsNetworkUnreachable(faultDto.Exception))
                return ErrorDialogResult.Retry;

            switch (source)
            {
                case ErrorSource.Auth:
                    return ErrorDialogResult.Retry;
                case ErrorSource.SignIn:
                    return ErrorDialogResult.Retry | ErrorDialogResult.LogOut | ErrorDialogResult.Support;
                case ErrorSource.AutoRefresh:
                    return ErrorDialogResult.Relogin;
                default:
                    return ErrorDialogResult.Continue | ErrorDialogResult.Relogin;
            }
        }

        public override bool NeedNativePopup(FaultDto faultDto, ErrorSource source)
        {
            return IsNetworkUnreachable(faultDto.Exception);
        }

        private static bool IsNetworkUnreachable(System.Exception exception)
        {
            int socketErrorCode;
            bool isSocketError = IsSocketError(exception, out socketErrorCode);
            return (isSocketError && socketErrorCode == (int)SocketError.NetworkUnreachable) ||
                   IsWebError(exception, WebExceptionStatus.NameResolutionFailure);
        }

        /// <summary>
        /// Returns false for anything that is not a WebException, including null.
        /// </summary>
        private static bool IsWebError(System.Exception exception, params WebExceptionStatus[] statuses)
        {
            var webException = exception as WebException;
            if (webException == null)
                return false;

            return statuses.Contains(webException.Status);
        }

        private static bool IsSocketError(System.Exception exception, out int code)
        {
            // Assigned before the type checks so that the out parameter is 0 on every false
            // return.
            code = 0;
            var webException = exception as WebException;
            if (webException == null)
                return false;

            var socketException = webException.InnerException as SocketException;
            if (socketException == null)
                return false;

            code = socketException.ErrorCode;
            return true;
        }
    }
}
