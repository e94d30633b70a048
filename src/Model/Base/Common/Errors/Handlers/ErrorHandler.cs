/*
 * Base for the fault handlers that ErrorManager picks among. Subclasses must say whether they
 * accept a fault, and must build its message and its dialog buttons. Process, Clear and
 * NeedNativePopup default to doing nothing or answering false. The protected helpers build the
 * shared parts of a message: a timestamped user-info block, a localized steps section, and a
 * compact exception summary.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Popups;

namespace Assets.Model.Base.Common.Errors.Handlers
{
    public abstract class ErrorHandler
    {
        public abstract bool CanProcess(FaultDto faultDto);

        public abstract CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source);

        public abstract ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source);

        public virtual void Process(FaultDto faultDto, ErrorSource source)
        {
        }

        public virtual void Clear()
        {
        }

        public virtual bool NeedNativePopup(FaultDto faultDto, ErrorSource source)
        {
            return false;
        }

        protected static string GetUserInfo()
        {
            System.DateTime time;
            string source;

            // Uses the server clock while the app model is active, and falls back to the device's
            // UTC clock otherwise. The suffix records which of the two was used.
            if (AppModel.IsActive)
            {
                time = AppModel.ServerTime.UtcNow;
                source = " UTC (server)\n";
            }
            else
            {
                time = System.DateTime.UtcNow;
                source = " UTC (client)\n";
            }

            return time.ToString("yyyy-MM-dd HH:mm:ss") + source + AppModel.Settings.ToUserInfoString();
        }

        protected static string GetSteps(StepsTypeId typeId)
        {
            string stepsTitle = Localizer.Instance.Localize("model-logic-errorManager-stepsTitle");
            // The localization key is built from the enum member name. For example, StepsC becomes
            // "model-logic-errorManager-StepsC".
            string stepsText = Localizer.Instance.Localize("model-logic-errorManager-" + typeId);
            return stepsTitle + System.Environment.NewLine + stepsText;
        }

        protected static string GetExceptionMessage(FaultDto faultDto)
        {
            string exceptionMessage = string.Empty;
            // A zero Code adds no prefix. Otherwise "LogicCode:<n>" is put directly in front of
            // the exception text, with no separator.
            if (faultDto.Code != 0)
            {
                exceptionMessage += string.Format("LogicCode:{0}", faultDto.Code);
            }
            var exception = faultDto.Exception;
            if (exception != null)
            {
                // Only the message of the innermost exception is reported; the messages of the
                // outer wrappers are dropped.
                while (exception.InnerException != null)
                    exception = exception.InnerException;

                exceptionMessage += exception.Message;
            }
            return exceptionMessage;
        }

        protected enum StepsTypeId
        {
            StepsA,
            StepsB,
            StepsC,
            StepsD,
        }
    }
}
