/*
 * Turns a State (message, button set, optional captions, result callback) into alert properties
 * and routes clicks back to the caller. Set expands the Buttons value into an ordered result array
 * through DialogHelper. Each button callback looks up its result in that array by position, closes
 * the popup and then passes the result to OnDialogResult. Cancel only works when the state allows
 * it, and it reports DialogResult.None.
 */
using System;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Popups
{
    public class AlertPopupContext : AlertBaseContext<AlertPopupContext.State>
    {

        public AlertPopupContext()
        {
        }

        /// <summary>
        /// Filled by SetupButtons, and the click callbacks index into it, so Set must run before
        /// any button is clicked.
        /// </summary>
        protected DialogResult[] CurrentButtons;

        protected override void Set()
        {
            Message.Set(CurrentState.Message);
            SetupButtons(CurrentState.Buttons);
            IsCancellable.Set(CurrentState.IsCancellable);
        }

        public override void FirstButtonClickCallback()
        {
            PerfomDialogResult(0);
        }
        public override void SecondButtonClickCallback()
        {
            PerfomDialogResult(1);
        }
        public override void ThirdButtonClickCallback()
        {
            PerfomDialogResult(2);
        }
        public override void CancelAlert()
        {
            // A non-cancellable alert ignores cancel completely: it neither closes nor raises a
            // result.
            if (!CurrentState.IsCancellable) return;
            TryClose();
            RaiseDialogResultEvent(DialogResult.None);
        }

        protected virtual void PerfomDialogResult(int buttonNum)
        {
            TryClose();
            // The popup closes before the callback runs, and buttonNum is the button's position in
            // CurrentButtons.
            RaiseDialogResultEvent(CurrentButtons[buttonNum]);
        }

        protected virtual void SetupButtons(DialogResult buttons)
        {
            CurrentButtons = DialogHelper.FetchButtons(buttons);
            SetButtonText(FirstButtonText, 0, CurrentState.FirstButtonText);
            // The second text is filled on every Set call from the current state.
            SetButtonText(SecondButtonText, 1, CurrentState.SecondButtonText);
            // State has no third caption, so the third button always shows the default label for
            // its result.
            SetButtonText(ThirdButtonText, 2);
        }

        protected virtual void SetButtonText(Common.Contextes.Core.StringProperty property, int buttonIndex, string text = null)
        {
            // Slots beyond the fetched buttons get empty text; for example, a two-result set
            // leaves ThirdButtonText empty.
            if (CurrentButtons.Length <= buttonIndex)
            {
                property.Set(String.Empty);
                return;
            }
            // A null custom caption falls back to the default label for that slot's result.
            var buttonText = text ?? DialogHelper.FetchButtonTextByResult(CurrentButtons[buttonIndex]);
            property.Set(buttonText);
        }

        protected void RaiseDialogResultEvent(DialogResult result)
        {
            if (CurrentState.OnDialogResult != null) CurrentState.OnDialogResult(result);
        }

        protected virtual void TryClose()
        {
            Close(true);
        }

        public class State
        {
            public string Message;
            public string FirstButtonText;
            public string SecondButtonText;
            public bool IsCancellable;
            public DialogResult Buttons;
            public Action<DialogResult> OnDialogResult;
        }
    }
}
