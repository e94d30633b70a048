/*
 * Shows error popups for failed game and auth commands by reacting to global error events, which
 * Init subscribes to on the main thread. Game errors first raise ErrorOccured. Fault code 99 opens
 * a download popup that leads to the update URL. Every other error goes through OnCommandError,
 * which fills in a missing message and logs a warning. ShowDialog then shows either a native
 * message box or the in-game error popup.
 */
using System;
using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.ViewModel.Base.Common
{
  internal static class ErrorPopupManager
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    public static event Action ErrorOccured;

    public static void Init()
    {
      StaticEvent.SubscribeAsyncOnMainThread<GlobalEventGameCmdError>("ErrorPopupManager.OnGameCommandError", OnGameCommandError);
      StaticEvent.SubscribeAsyncOnMainThread<GlobalEventAuthCmdError>("ErrorPopupManager.OnAuthCommandError", OnAuthCommandError);
    }

    private static void OnAuthCommandError(GlobalEventAuthCmdError e)
    {
      // Auth errors do not raise ErrorOccured and have no code-99 handling.
      OnCommandError(e.Tag, e.FaultDto, e);
    }

    private static void OnGameCommandError(GlobalEventGameCmdError e)
    {
      if (ErrorOccured != null)
      {
        ErrorOccured();
      }

      var faultDto = e.FaultDto;
      // This path skips OnCommandError, so nothing is logged, no exception text is shown, and any
      // result of the popup opens the update URL.
      if (faultDto != null && faultDto.Code == 99)
      {
        var state = new ErrorPopupContext.State
        {
          Message = e.Message.MainMessage,
          Caption = e.Message.Caption,
          Buttons = ErrorDialogResult.Download,
          OnDialogResult = result => Application.OpenURL(BuildSettings.UpdateUrl)
        };
        AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, state);
      }
      else
      {
        OnCommandError(e.Tag, faultDto, e);
      }
    }

    private static void OnCommandError(string tag, FaultDto faultDto, GlobalEventCmdError e)
    {
      // An existing message is kept; otherwise the fault's message is used, then the localized
      // unknown-error text, and the English literal only when Localize returns null.
      if (String.IsNullOrEmpty(e.Message.MainMessage))
      {
        if (faultDto != null)
        {
          e.Message.MainMessage = faultDto.Message;
        }

        if (String.IsNullOrEmpty(e.Message.MainMessage))
        {
          e.Message.MainMessage = Localizer.Instance.Localize("model-logic-errorManager-unknown") ?? "Unknown error. Please, try again";
        }
      }

      if (faultDto == null)
      {
        Log.WarnFormat("{0}: {1}", tag, e.Message.MainMessage);
      }
      else
      {
        Log.WarnFormat("{0}: {1}\nFaultDto - {2}", tag, e.Message.MainMessage, faultDto.ToString());
        if (faultDto.ErrorCode == ErrorCode.AnotherUserSessionIsActive)
        {
          // Another active session forces user interaction on the next authentication.
          AppModel.Auth.Option = AuthOption.InteractionRequired;
        }
      }

      ShowDialog(e.NativePopup, e.Message, e.Buttons, e.ResultProcessingAction, e.TimeoutMs);
    }

    private static void ShowDialog(bool native, CmdErrorMessage messages, ErrorDialogResult buttons, Action<ErrorDialogResult> action, int timeoutMs)
    {
      // The native box shows its own localized caption and passes neither the message's caption,
      // the exception text nor the timeout.
      if (native)
      {
        var caption = Localizer.Instance.Localize("model-logic-errorManager-nativePopupCaption");
        AppViewModel.Dialogs.OpenNativeMessageBox(caption, messages.MainMessage, buttons, action);
      }
      else
      {
        var state = new ErrorPopupContext.State()
        {
          Message = messages.MainMessage,
          Caption = messages.Caption,
          ErrorData = messages.ExceptionMessage,
          ErrorMessageType = messages.ErrorMessageType,
          Buttons = buttons,
          OnDialogResult = action,
          TimeoutMs = timeoutMs,
        };
        AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, state);
      }
    }
  }
}
