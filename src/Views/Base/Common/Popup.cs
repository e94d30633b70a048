using System;
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

// ReSharper disable once CheckNamespace
namespace Assets.Views.Base.Common
{
    /// <summary>
    /// Base popup, built like Form: the popup manager opens and closes it, the state goes to the
    /// context before the context is enabled, and the context closes the popup through the
    /// close callback.
    /// </summary>
    public abstract class Popup<TContext> : BaseView<TContext>, IPopup where TContext : IContext, new()
    {
        private Action<PopupType, bool> _closeCallback;
        private bool _settingUp;

        #region Public properties

        public abstract PopupType Type { get; }

        public virtual bool IsModal { get { return false; } }

        public bool IsOpened { get; private set; }

        #endregion Public properties


        #region Public Methods

        public void Open(object state, Action<PopupType, bool> closeCallback)
        {
            _closeCallback = closeCallback;
            IsOpened = true;
            OpenState = state;

            // Activation runs Awake on a first open, which makes the context; the context is
            // enabled only after it has its state.
            _settingUp = true;
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            _settingUp = false;

            var popupContext = Context as IPopupContext;
            if (popupContext != null)
                popupContext.SetCloseAction(RequestClose);

            var stateContext = Context as IPopupContextWithState;
            if (stateContext != null)
                stateContext.SetState(state);

            EnableContext();

            OnOpened();
        }

        public void Close()
        {
            if (!IsOpened)
                return;

            IsOpened = false;
            gameObject.SetActive(false);

            OnClosed();
        }

        public void TryCancel()
        {
            OnTryCancel();
        }

        #endregion


        #region Protected

        /// <summary>
        /// The state the popup was last opened with.
        /// </summary>
        protected object OpenState { get; private set; }

        /// <summary>
        /// Asks the popup manager to close this popup.
        /// </summary>
        protected void RequestClose(bool sync)
        {
            if (_closeCallback != null)
                _closeCallback(Type, sync);
        }

        protected virtual void OnOpened()
        {
        }

        protected virtual void OnClosed()
        {
        }

        /// <summary>
        /// Back button or a tap outside: a popup that is not modal closes.
        /// </summary>
        protected virtual void OnTryCancel()
        {
            if (!IsModal)
                RequestClose(true);
        }

        /// <summary>
        /// The context is enabled only while the popup is opened, or whenever AppModel is not
        /// active.
        /// </summary>
        protected sealed override void EnableContext()
        {
            if (_settingUp)
                return;

            if (IsOpened || !AppModel.IsActive)
                base.EnableContext();
        }

        #endregion
    }
}
