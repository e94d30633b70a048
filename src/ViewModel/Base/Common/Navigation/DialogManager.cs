/*
 * Opens message dialogs either as an in-app alert popup or through the native dialog service held
 * in NativeDialogs. The native path turns a button-set enum into button captions and shows them.
 * It then maps the caption of the pressed button back to the enum for the caller's callback.
 */
using System;
using Assets.Dependencies.Logging;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Popups;
using System.Reflection;

namespace Assets.ViewModel.Base.Common.Navigation
{
    public class DialogManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        public INativeDialogs NativeDialogs { get; set; }
        
        /// <summary>
        /// Copies every argument unchanged into an alert popup state; the popup delivers the chosen
        /// DialogResult to callback.
        /// </summary>
        public void OpenMessageBox(string message, DialogResult buttons = DialogResult.Ok,
            bool isCancelable = true, Action<DialogResult> callback = null,
            string secondButtonText = null, string firstButtonText = null)
        {
            AppViewModel.Alerts.Open(PopupType.AlertPopup,
                new AlertPopupContext.State
                {
                    Message = message,
                    Buttons = buttons,
                    IsCancellable = isCancelable,
                    OnDialogResult = callback,
                    SecondButtonText = secondButtonText,
                    FirstButtonText = firstButtonText
                });
        }
        
        public void OpenNativeMessageBox(string caption, string message,
            DialogResult buttons = DialogResult.Ok, Action<DialogResult> onCloseCallback = null)
        {
            // The caption-to-result conversion runs only when a callback was given.
            Action<string> callback = t =>
            {
                if (onCloseCallback != null)
                {
                    onCloseCallback(DialogHelper.FetchDialogResultByButtonText(t));
                }
            };
            OpenNativeMessageBox(caption, message, DialogHelper.FetchButtonsName(buttons), callback);
        }
        
        /// <summary>
        /// Same flow as the DialogResult overload, but for the ErrorDialogResult button set and its
        /// own caption mapping.
        /// </summary>
        public void OpenNativeMessageBox(string caption, string message, ErrorDialogResult buttons, Action<ErrorDialogResult> onCloseCallback = null)
        {
            Action<string> callback = t =>
            {
                if (onCloseCallback != null)
                {
                    onCloseCallback(DialogHelper.FetchErrorDialogResultByButtonText(t));
                }
            };
            OpenNativeMessageBox(caption, message, DialogHelper.FetchButtonsName(buttons), callback);
        }
        
        private void OpenNativeMessageBox(string caption, string message, string[] buttons,
            Action<string> onCloseCallback)
        {
            // Without a NativeDialogs instance the error is logged and onCloseCallback is never
            // called, so a caller waiting on it gets no result.
            if (NativeDialogs == null)
            {
                Log.Error("Instance of NativeDialogs is null");
                return;
            }

            NativeDialogs.ShowMessageBox(caption, message, buttons, false, onCloseCallback);
        }
    }
}
