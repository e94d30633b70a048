/*
 * Base for form views that tracks whether the form is open, hands an optional state object to a
 * context that can hold one, and shows or hides itself through a gently-disabler component. Open
 * and Close do nothing when called twice in a row. Each sets IsOpened before touching the context,
 * so the sealed EnableContext override can check it. The gently disabler is looked up once and
 * cached; if FormsController.EnableFormAnimation is set and none exists, a UIWidgetGentlyDisabler
 * is added. Animation start and end calls are forwarded to every child animation handler.
 */
using Assets.Model.Base;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Managing;
using Assets.Views.NGUI.Controls.MainScene.Navigation;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Views.Base.Common 
{
    public abstract class Form<TContext> : BaseView<TContext>, IAnimatedForm, IFormState, IForm, IAnimationFormHandler, IAnimatedFormView where TContext: FormContext, new()
    {
        #region Public properties
        public abstract FormType Type { get; }

        public bool IsOpened { get; private set; }

        public virtual bool UseAnimation { get { return true; } }

        public object CurrentContextState { get { return GetRootContextState(); } }

        FormAnimationStates IAnimatedForm.AnimatingState { get; set; }
        #endregion Public properties


        #region Public Methods

        /// <summary>
        /// The state is stored on the context before the object or context is enabled, so the
        /// context already holds it when it becomes active. An active object gets its context
        /// enabled directly, while an inactive object is only activated.
        /// </summary>
        public void Open(object state)
        {
            if (IsOpened)
                return;

            IsOpened = true;
            
            var stateContext = Context as IFormContextWithState;
            if (stateContext != null)
                stateContext.RawState = state;

            if (gameObject.activeSelf)
            {
                EnableContext();
            }
            else
            {
                gameObject.SetActive(true);
            }

            var disabler = GetGentlyDisabler(true, FormsController.EnableFormAnimation);
            if (disabler != null)
                disabler.EnableGently();

            OnOpened();
        }


        /// <summary>
        /// With a disabler, the context is disabled and the object is hidden gently but stays
        /// active. Without one, the whole object is deactivated.
        /// </summary>
        public void Close()
        {
            if (!IsOpened)
                return;

            IsOpened = false;

            var disabler = GetGentlyDisabler(true, FormsController.EnableFormAnimation);
            if (disabler != null)
            {
                DisableContext();
                disabler.DisableGently();
            }
            else
            {
                gameObject.SetActive(false);
            }

            OnClosed();
        }

        #endregion


        #region Private Methods

        private object GetRootContextState()
        {
            var stateContext = Context as IFormContextWithState;
            return stateContext != null ? stateContext.RawState : null;
        }

        #endregion


        #region Protected: Handlers

        protected virtual void OnOpened()
        {    
        }

        protected virtual void OnClosed()
        {
        }

        protected virtual void OnAnimationStarted()
        {
        }

        protected virtual void OnAnimationEnded()
        {
        }

        #endregion



        #region Overridden Handlers

        /// <summary>
        /// These sealed empty overrides stop subclasses from reacting to raw enable or disable
        /// events; subclasses should use OnOpened and OnClosed instead.
        /// </summary>
        protected sealed override void OnEnabled()
        {
        }

        protected sealed override void OnDisabled()
        {
        }

        /// <summary>
        /// The context is enabled only while the form is open, or while AppModel.IsActive is false.
        /// </summary>
        protected sealed override void EnableContext()
        {
            if (IsOpened || !AppModel.IsActive)
                base.EnableContext();
        }

        #endregion


        #region static part

        private IGentlyDisabler _gentlyDisabler;

        /// <summary>
        /// A cached disabler is reused when cached is true. Otherwise the component is looked up
        /// again and stored. If none is found and addIfMissing is false, the result is null.
        /// </summary>
        private IGentlyDisabler GetGentlyDisabler(bool cached, bool addIfMissing = false)
        {
            if (cached && _gentlyDisabler != null)
                return _gentlyDisabler;

            _gentlyDisabler = GetComponent(typeof(IGentlyDisabler)) as IGentlyDisabler;

            if (_gentlyDisabler == null)
                if(addIfMissing)
                    _gentlyDisabler = gameObject.AddComponent<UIWidgetGentlyDisabler>();

            return _gentlyDisabler;
        }

        void IAnimatedFormView.SetSides(Vector2 position, Vector2 size)
        {
            var rect = this.gameObject.GetComponent<UIRect>();
            // Anchors are cleared first so that the explicit rect set next stands on its own. For
            // example, position (0,0) and size (100,50) give x -51, y -25, width 102 and height
            // 50.
            rect.SetAnchor((GameObject)null);
            rect.SetRect(-size.x/2 + position.x-1/*подгонка от обрезания ресайзера спрайта формы*/, -size.y/2 + position.y, size.x + 2, size.y);
        }

        private IAnimationFormHandler[] _animationHandlers;

        void IAnimationFormHandler.StartAnimation()
        {
            // The handler list is stored so that EndAnimation notifies the same set.
            // GetComponentsInChildren also returns this form itself, which is skipped below. The
            // Equals(null) check skips destroyed Unity objects.
            _animationHandlers = gameObject.GetComponentsInChildren<IAnimationFormHandler>();
            foreach (var subForm in _animationHandlers)
            {
                if(subForm != null && !subForm.Equals(null) && !subForm.Equals(this))
                    subForm.StartAnimation();
            }

            OnAnimationStarted();
        }

        void IAnimationFormHandler.EndAnimation()
        {
            foreach (var subForm in _animationHandlers)
            {
                if (subForm != null && !subForm.Equals(null) && !subForm.Equals(this))
                    subForm.EndAnimation();
            }

            OnAnimationEnded();
        }


        
        #endregion static part
    }
}
