/*
 * Turns four server fault codes (IP ban, account ban, another active session, invalid client
 * version) into error dialog content. CanProcess accepts those codes. GetMessage runs three checks
 * in a fixed order; each returns false at once unless the code is its own, and otherwise fills the
 * shared CmdErrorMessage, so at most one of them writes to it. GetButtons picks the dialog buttons
 * from the same code. Ban and session faults carry a JSON payload in the fault's Message, which is
 * read into the nested DTO classes.
 */
namespace Assets.Model.Base.Common.Errors.Handlers
{
    using System;
    using Json;
    using Model.Base.Network.GameServer.Dto;
    using Model.Base.Network.GameServer.Utils;
    using ViewModel.Base.Popups;

    public class SpecificLogicErrorHandler : ErrorHandler
    {
        /// <summary>
        /// Only these four codes are accepted; every other code returns false and is left to
        /// another handler.
        /// </summary>
        public override bool CanProcess(FaultDto faultDto)
        {
            switch (faultDto.ErrorCode)
            {
                case ErrorCode.IpAddressIsBanned:
                case ErrorCode.UserIsBanned:
                case ErrorCode.AnotherUserSessionIsActive:
                case ErrorCode.Generic_InvalidClientVersion:
                    return true;
            }

            return false;
        }

        public override CmdErrorMessage GetMessage(FaultDto faultDto, ErrorSource source)
        {
            var result = new CmdErrorMessage
            {
                ErrorMessageType = ErrorType.Specific
            };

            // The || chain stops at the first check that claims the code; if none does (a code
            // CanProcess would reject), null is returned and the prepared message is dropped.
            if (IsInvalidClientVersion(faultDto, result, source) ||
                IsBannedUser(faultDto, result, source) ||
                IsMoreThanOneClient(faultDto, result, source))
                return result;
            return null;
        }

        public override ErrorDialogResult GetButtons(FaultDto faultDto, ErrorSource source)
        {
            switch (faultDto.ErrorCode)
            {
                // Bans offer Retry, LogOut and Support; every other code, including codes
                // CanProcess rejects, falls through to Relogin and Support.
                case ErrorCode.IpAddressIsBanned:
                case ErrorCode.UserIsBanned:
                    return ErrorDialogResult.Retry | ErrorDialogResult.LogOut | ErrorDialogResult.Support;
                case ErrorCode.AnotherUserSessionIsActive:
                case ErrorCode.Generic_InvalidClientVersion:
                default:
                    return ErrorDialogResult.Relogin | ErrorDialogResult.Support;
            }
        }

        private bool IsInvalidClientVersion(FaultDto faultDto, CmdErrorMessage result, ErrorSource source)
        {
            if (faultDto.ErrorCode != ErrorCode.Generic_InvalidClientVersion)
                return false;
            result.MainMessage = Common.Localization.Localizer
                .Instance.Localize("model-logic-errorManager-invalidClientVersion");
            // The version-mismatch path puts only the source tag into the exception text, with no
            // user info, unlike the ban and session paths.
            result.ExceptionMessage = $"[{source}] ";
            return true;
        }

        private bool IsBannedUser(FaultDto faultDto, CmdErrorMessage result, ErrorSource source)
        {
            if (faultDto.ErrorCode != ErrorCode.UserIsBanned && faultDto.ErrorCode != ErrorCode.IpAddressIsBanned)
                return false;
            // The fault Message is parsed as JSON, with key r holding the reason and d the end
            // date; a ban with no d counts as permanent.
            var bannedData = faultDto.Message.FromJsonStr<BanMessageDto>();
            if (bannedData.IsPermanent)
            {
                result.MainMessage = faultDto.ErrorCode == ErrorCode.UserIsBanned
                    ? Common.Localization.Localizer.Instance.Localize("model-logic-errorManager-accountBlocked")
                    : Common.Localization.Localizer.Instance.Localize("model-logic-errorManager-ipBlocked");
            }
            else
            {
                var prefix = faultDto.ErrorCode == ErrorCode.UserIsBanned
                    ? Common.Localization.Localizer.Instance.Localize("model-logic-errorManager-accountBlockedTill")
                    : Common.Localization.Localizer.Instance.Localize("model-logic-errorManager-ipBlockedTill");
                // Example: a temporary account ban yields the localized account-blocked-till text,
                // one space, then BannedUntil in its default DateTime string form.
                result.MainMessage = $"{prefix} {bannedData.BannedUntil}";
            }

            // A reason, when present, is appended after one blank line.
            if (!string.IsNullOrEmpty(bannedData.BanReason))
                result.MainMessage += Environment.NewLine + Environment.NewLine + bannedData.BanReason;

            result.ExceptionMessage = $"[{source}] " + Environment.NewLine + GetUserInfo();
            result.Caption = null;

            return true;
        }

        private bool IsMoreThanOneClient(FaultDto faultDto, CmdErrorMessage result, ErrorSource source)
        {
            if (faultDto.ErrorCode != ErrorCode.AnotherUserSessionIsActive)
                return false;

            // Fallback text for when the localized template cannot be loaded; once Localize
            // succeeds, message holds the template instead.
            var message = "Unknown error";
            try
            {
                message = Common.Localization.Localizer.Instance.Localize("model-logic-errorManager-moreThanOneClient");
                var data = faultDto.Message.FromJsonStr<MultipleClientsDto>();
                // The template receives {0} the session open date in the current culture's short
                // date pattern, {1} its short time pattern form, and {2} the last client's host
                // address.
                result.MainMessage = string.Format(message, 
                    data.SessionOpenedTime.ToString(Common.Localization.Localizer.Instance.CurrentCulture.DateTimeFormat.ShortDatePattern), 
                    data.SessionOpenedTime.ToString(Common.Localization.Localizer.Instance.CurrentCulture.DateTimeFormat.ShortTimePattern),
                    data.LastClientHostAddress);
            }
            catch
            {
                // A failure in localizing, parsing or formatting lands here; if the template was
                // already loaded it is shown unformatted, otherwise the fallback text is shown.
                result.MainMessage = message;
            }
            result.ExceptionMessage = $"[{source}] " + Environment.NewLine + GetUserInfo();

            return true;
        }

        /// <summary>
        /// Payload for another active session: key i holds the last client's host address and d the
        /// time that session opened.
        /// </summary>
        public class MultipleClientsDto
        {
            [JsonAttribute("i")]
            public string LastClientHostAddress;

            [JsonAttribute("d")]
            public DateTime SessionOpenedTime;
        }

        public class BanMessageDto
        {
            [JsonAttribute("r")]
            public string BanReason;

            [JsonAttribute("d")]
            public DateTime? BannedUntil;

            public bool IsPermanent
            {
                // A ban is permanent when there is no end date or the end date falls in year 2100
                // or later; for example, 2100-01-01 counts as permanent and 2099-12-31 does not.
                get { return !BannedUntil.HasValue || BannedUntil.Value.Year >= 2100; }
            }
        }
    }
}
