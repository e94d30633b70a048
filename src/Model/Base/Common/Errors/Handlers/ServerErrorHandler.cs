/*
 * Handles faults whose WebException carries an HTTP response with status 500, 404 or 503. The
 * message body depends on the error source, while the caption and the diagnostic line are the same
 * for every source. Because ErrorManager tries the connection handler first, a fault accepted by
 * both goes to the connection handler.
 */
using System.Net;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Popups;

namespace Assets.Model.Base.Common.Errors.Handlers
{
    public class ServerErrorHandler : ErrorHandler
    {
        public override bool CanProcess(FaultDto faultDto)
        {
            // Each check repeats the cast chain; the fault is accepted when any of the three
            // statuses matches.
            return IsHttpError(faultDto, HttpStatusCode.InternalServerError) ||
                   IsHttpError(faultDto, HttpStatusCode.NotFound) ||
                   IsHttpError(faultDto, HttpStatusCode.ServiceUnavailable);
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var message = new CmdErrorMessage();

            switch (source)
            {
                case ErrorSource.Auth:
                    // Authentication and sign-in share the same generic HTTP error text.
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpError");
                    break;
                case ErrorSource.SignIn:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpError");
                    break;
                case ErrorSource.AutoRefresh:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpErrorDuringAutorefresh");
                    break;
                default:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-httpErrorDuringGameCommandExecution");
                    break;
            }

            message.Caption = Localizer.Instance.Localize("model-logic-errorManager-httpError-caption");
            message.ExceptionMessage =
                string.Format("[{0}] ", source) + GetExceptionMessage(faultDto) + System.Environment.NewLine + GetUserInfo();
            message.ErrorMessageType = ErrorType.Server;
            return message;
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            switch (source)
            {
                case ErrorSource.Auth:
                case ErrorSource.SignIn:
                    // Setup stages offer Retry, LogOut and Support. Auto-refresh offers only
                    // Relogin, and any other command offers Continue or Relogin.
                    return ErrorDialogResult.Retry | ErrorDialogResult.LogOut | ErrorDialogResult.Support;
                case ErrorSource.AutoRefresh:
                    return ErrorDialogResult.Relogin;
                default:
                    return ErrorDialogResult.Continue | ErrorDialogResult.Relogin;
            }
        }

        public bool IsHttpError(FaultDto faultDto, HttpStatusCode code)
        {
            // A non-WebException, or a WebException without an HttpWebResponse (for example, when
            // no response arrived), is not an HTTP error here.
            var errorInfo = faultDto.Exception as WebException;
            if (errorInfo == null)
                return false;

            var response = errorInfo.Response as HttpWebResponse;
            if (response == null)
                return false;

            return response.StatusCode == code;
        }
    }
}
