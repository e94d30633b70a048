/*
 * Fallback handler that accepts every fault and builds a generic unexpected-error message. The
 * main text is the same for all sources, while the caption depends on where the fault came from:
 * Auth and SignIn share one caption and any other source gets the game-command caption. The
 * exception text joins the source tag, the fault's exception message and the user info.
 */
namespace Assets.Model.Base.Common.Errors.Handlers
{
    using Model.Base.Network.GameServer.Dto;
    using Model.Base.Network.GameServer.Utils;
    using ViewModel.Base.Popups;

    public class UnknownErrorHandler : ErrorHandler
    {
        public override bool CanProcess(FaultDto faultDto)
        {
            // Always true, so any fault that reaches this handler is accepted whatever its code.
            return true;
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var result = new CmdErrorMessage();
            switch(source)
            {
                // The Auth and SignIn cases set the same keys; they are listed separately but give
                // an identical result.
                case ErrorSource.Auth:
                    result.MainMessage = Common.Localization.Localizer
                        .Instance.Localize("model-logic-errorManager-unexpectedError");
                    result.Caption = Common.Localization.Localizer
                        .Instance.Localize("model-logic-errorManager-unexpectedErrorDuringAuthenticationOrSingIn-caption");
                    break;
                case ErrorSource.SignIn:
                    result.MainMessage = Common.Localization.Localizer
                        .Instance.Localize("model-logic-errorManager-unexpectedError");
                    result.Caption = Common.Localization.Localizer
                       .Instance.Localize("model-logic-errorManager-unexpectedErrorDuringAuthenticationOrSingIn-caption");
                    break;
                default:
                    result.MainMessage = Common.Localization.Localizer
                        .Instance.Localize("model-logic-errorManager-unexpectedError");
                    result.Caption = Common.Localization.Localizer
                       .Instance.Localize("model-logic-errorManager-unexpectedErrorDuringGameCommandExecution-caption");
                    break;
            }

            result.ErrorMessageType = ErrorType.Unknown;
            // Example for source SignIn: "[SignIn] ", then the fault's exception message, a
            // newline, then the user info.
            result.ExceptionMessage = $"[{source}] " + GetExceptionMessage(faultDto) + System.Environment.NewLine + GetUserInfo();
            return result;
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            // Game command faults once also offered a VersionCheck button; ErrorDialogResult has no
            // such button and no result handler (BaseGameCmd, LoginManager) acts on one, so every
            // source gets the same two.
            return ErrorDialogResult.Relogin | ErrorDialogResult.Support;
        }
    }
}
