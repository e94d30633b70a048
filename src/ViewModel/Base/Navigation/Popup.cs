using System;
using Assets.ViewModel.Base.Common.Navigation;
using UnityEngine;

namespace Assets.ViewModel.Base.Navigation
{
    /// <summary>
    /// A popup without a context: the popup manager opens and closes it by showing and hiding its
    /// object.
    /// </summary>
    public abstract class Popup : MonoBehaviour, IPopup
    {
        private Action<PopupType, bool> _closeCallback;

        public abstract PopupType Type { get; }

        public virtual bool IsModal
        {
            get { return false; }
        }

        public bool IsOpened { get; private set; }

        public void Open(object state, Action<PopupType, bool> closeCallback)
        {
            _closeCallback = closeCallback;
            IsOpened = true;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            if (!IsOpened)
                return;

            IsOpened = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// A popup that is not modal closes.
        /// </summary>
        public void TryCancel()
        {
            if (!IsModal && _closeCallback != null)
                _closeCallback(Type, true);
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
