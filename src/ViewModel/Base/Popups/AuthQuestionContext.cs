/*
 * Shows an authentication question as an alert with up to three buttons, each bound to one option
 * from State.QuestionParams. Set fills the message and button texts by option position, and a
 * button click passes the matching option to State.OnOptionSelected before closing the popup.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Login;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Popups
{
    public class AuthQuestionContext : AlertBaseContext<AuthQuestionContext.State>
    {
        protected override void Set()
        {
            // Without a state or question parameters, the alert keeps whatever message and button
            // texts it already has.
            if (CurrentState == null || CurrentState.QuestionParams == null)
                return;

            if (CurrentState.QuestionParams.TextData != null && CurrentState.QuestionParams.TextData.Text != null)
                Message.Set(CurrentState.QuestionParams.TextData.Text);

            // Options past the third are never shown, and a missing option leaves its button text
            // empty.
            UpdateButtonText(FirstButtonText, GetOptionByIndex(0));
            UpdateButtonText(SecondButtonText, GetOptionByIndex(1));
            UpdateButtonText(ThirdButtonText, GetOptionByIndex(2));
        }

        public override void FirstButtonClickCallback()
        {
            // When no option exists at this position, SelectOption ignores the null and the click
            // only closes the popup.
            SelectOption(GetOptionByIndex(0));
            ClosePopup();
        }

        public override void SecondButtonClickCallback()
        {
            SelectOption(GetOptionByIndex(1));
            ClosePopup();
        }

        public override void ThirdButtonClickCallback()
        {
            SelectOption(GetOptionByIndex(2));
            ClosePopup();
        }

        public override void CancelAlert()
        {
            // A non-cancellable alert can only be closed through one of its buttons.
            if (!IsCancellable)
                return;

            ClosePopup();
        }

        private QuestionOption GetOptionByIndex(int index)
        {
            if (CurrentState == null || CurrentState.QuestionParams == null || CurrentState.QuestionParams.Options == null)
                return null;

            List<QuestionOption> currentOptions = CurrentState.QuestionParams.Options;

            // Out-of-range indexes, negative or beyond the list, give null rather than throwing.
            if (index >= 0 && index < currentOptions.Count)
                return currentOptions[index];

            return null;
        }

        public void SelectOption(QuestionOption option)
        {
            if (option == null)
                return;

            // The callback is optional; with none set, a selection has no effect beyond the caller
            // closing the popup.
            if (CurrentState != null && CurrentState.OnOptionSelected != null)
            {
                CurrentState.OnOptionSelected(option);
            }
        }

        private static void UpdateButtonText(StringProperty buttonText, QuestionOption option)
        {
            if (buttonText == null)
                return;

            if (option != null && option.TextData != null && option.TextData.Text != null)
                buttonText.Set(option.TextData.Text);
            else
                buttonText.Set(String.Empty);
        }

        public class State
        {
            public AskQuestionParams QuestionParams;
            public Action<QuestionOption> OnOptionSelected;
        }
    }
}
