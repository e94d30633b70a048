/*
 * Handles faults whose error code has a localized message in the app's string resources. The
 * code-to-text table is filled lazily the first time CanProcess runs against an empty table, and
 * Clear empties it so the next check reloads it. Every access to the table is taken under a lock
 * on the table itself. GetMessage looks the code up directly, so it relies on CanProcess having
 * accepted the fault first. For the unit-movement limit codes, it also fills in the current limit.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Popups;

namespace Assets.Model.Base.Common.Errors.Handlers
{
    public class LogicErrorHandler : ErrorHandler
    {
        /// <summary>
        /// Maps an error code to its localized text; it is empty until first use and again after
        /// Clear.
        /// </summary>
        private readonly Dictionary<int, string> _errorMessages = new Dictionary<int, string>();

        public override bool CanProcess(FaultDto faultDto)
        {
            lock (_errorMessages)
            {
                // If the resource table is null, AddCodes adds nothing and the table stays empty,
                // so the load is retried on every later check.
                if (_errorMessages.Count == 0)
                    AddCodes();

                if (_errorMessages.ContainsKey((int) faultDto.ErrorCode))
                    return true;

                return false;
            }
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var message = new CmdErrorMessage();
            string errorCodeMessage;
            lock (_errorMessages)
            {
                // The indexer throws KeyNotFoundException for a code not in the table.
                // ErrorManager asks for a message only after this handler's CanProcess accepted
                // the fault.
                errorCodeMessage = _errorMessages[(int) faultDto.ErrorCode];
            }
            switch (source)
            {
                case ErrorSource.Auth:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-logicErrorDuringAuthentication") + System.Environment.NewLine + errorCodeMessage;
                    message.Caption = Localizer.Instance.Localize("model-logic-errorManager-errorDuringAuthentication-caption");
                    break;
                case ErrorSource.SignIn:
                    message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-logicErrorDuringSingIn") + System.Environment.NewLine + errorCodeMessage;
                    message.Caption = Localizer.Instance.Localize("model-logic-errorManager-errorDuringSingIn-caption");
                    break;
                default:
                    // Outside authentication and sign-in, the code's own text is shown alone, with
                    // no caption.
                    message.MainMessage = errorCodeMessage;
                    message.Caption = null;
                    break;
            }
            message.ExceptionMessage = string.Format("[{0}] ", source) + System.Environment.NewLine + GetUserInfo();
            message.ErrorMessageType = ErrorType.Logic;

            // Runs after MainMessage is set, because the limit formatting rewrites that text.
            FillParamsIfNeed(faultDto.ErrorCode, message);

            return message;
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            // Authentication and sign-in failures offer Retry, LogOut and Support; all other
            // sources only offer Continue.
            return (source == ErrorSource.Auth || source == ErrorSource.SignIn) ? ErrorDialogResult.Retry | ErrorDialogResult.LogOut | ErrorDialogResult.Support : ErrorDialogResult.Continue;
        }

        public override void Clear()
        {
            lock (_errorMessages)
            {
                _errorMessages.Clear();
            }
        }

        private void FillParamsIfNeed(ErrorCode code, CmdErrorMessage message)
        {
            switch (code)
            {
                case ErrorCode.Unit_CaravanMovingLimitReached:
                    GetUnitLimitMessage(message, c => c.CaravansCount,"model-logic-errorManager-caravanMovingLimitReachedTechMaxLevel");
                    break;
                case ErrorCode.Unit_AttackMovingLimitReached:
                    GetUnitLimitMessage(message, c => c.AttackCount, "model-logic-errorManager-attackMovingLimitReachedTechMaxLevel");
                    break;
                case ErrorCode.Unit_ReconMovingLimitReached:
                    GetUnitLimitMessage(message, c => c.ReconCount, "model-logic-errorManager-attackMovingLimitReachedTechMaxLevel");
                    break;
            }
        }

        private void GetUnitLimitMessage(CmdErrorMessage message, System.Func<MovingUnitCount, int> limitSelector, string ifMaxLevelKey)
        {
            int limit;
            using (var ctx = AppModel.ReadUser())
            {
                // The limit and the technology level are read inside one user-read context, which
                // is disposed before the message is formatted.
                limit = limitSelector(ctx.Technologies.GetMovingUnitCountLimit());
                var unitMovingTech = ctx.Technologies[1098];
                var unitMovingTechType = StaticData.GetObjectType(1098);
                // When the technology's level has reached its type's level count, the code's
                // message is replaced by the max-level text given by the caller.
                if (unitMovingTech.Level >= unitMovingTechType.SaleableInfo.LevelsCount)
                    message.MainMessage = Localizer.Instance.Localize(ifMaxLevelKey);
            }

            // Fills {0} with the limit. For example, a limit of 3 and the text "Limit {0} reached"
            // give "Limit 3 reached".
            message.MainMessage = string.Format(message.MainMessage, limit);
        }

        private void AddCodes()
        {
            if (AppModel.StringResorces.ErrorCodes == null)
                return;
            foreach (var error in AppModel.StringResorces.ErrorCodes)
            {
                // The values in the resource table are localization keys and are resolved to text
                // once, at load time.
                _errorMessages.Add(error.Key, Loc(error.Value));
            }
        }

        private static string Loc(string key)
        {
            return Localizer.Instance.Localize(key);
        }
    }
}
