/*
 * Base contexts for full-screen forms. The untyped base adds back and close flags, title and help
 * texts, and the close and back actions, which go through AppViewModel. The generic layer adds a
 * typed state that callers can also read and write as a plain object.
 */
using AppModel = Assets.Model.Base.AppModel;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Common.Events;

namespace Assets.ViewModel.Base.Common.Contextes
{
    public abstract class FormContext<TState> : FormContext, IFormContextWithState where TState : class, new()
    {
        /// <summary>
        /// Writing through this untyped accessor casts, which throws on a wrong type, and then
        /// calls OnStateChanged. Setting CurrentState directly does not call it.
        /// </summary>
        object IFormContextWithState.RawState
        {
            get => CurrentState;
            set
            {
                CurrentState = (TState) value;
                OnStateChanged();
            }
        }

        public TState CurrentState { get; set; }

        /// <summary>
        /// Creates a default state lazily, so subclasses can read CurrentState when nobody has set
        /// one.
        /// </summary>
        protected void CheckEmptyState()
        {
            if (CurrentState == null) CurrentState = new TState();
        }

        protected virtual void OnStateChanged()
        {
        }
    }

    public abstract class FormContext : RefreshableContext
    {
        public readonly BoolProperty
            CanGoBack = new BoolProperty(true),
            CanClose = new BoolProperty(true);

        public readonly StringProperty
            TitleText = new StringProperty(),
            HelpText = new StringProperty(),
            ExtraHelpText = new StringProperty();

        public void OnCloseClick()
        {
            AppViewModel.Forms.Close();
        }

        public virtual void OnBackClick()
        {
            // A popup closed by this back press uses up the press. So does an active waiting view.
            // Only when neither applies does the form navigate back. Because of the short-circuit,
            // the popup close is tried first, and the waiting view is checked only when no popup
            // was closed.
            if (AppViewModel.CloseOpenedPopupOnBackClick() ||
                (bool) AppViewModel.WaitingView.Active) return;

            AppViewModel.Forms.OpenPrevious();
        }
    }
}
