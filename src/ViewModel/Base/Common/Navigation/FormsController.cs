/*
 * Runs the opening and closing of single forms, with or without animation, and tracks whether a
 * transition is in progress. The base class holds the Animating flag, the animation start and end
 * events, and the finishing steps both paths share. FormControllerImpl decides per form whether to
 * animate and hands animated transitions to an animation controller found on the forms layer.
 * Clicks are locked when a transition starts and unlocked as it finishes.
 */
using System;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Common.Navigation
{
    public abstract class FormsController
    {
        /// <summary>
        /// Static switch shared by all controllers and false by default. With it false, every form
        /// opens and closes at once and clicks are never locked.
        /// </summary>
        public static bool EnableFormAnimation;

        protected readonly LayerManager Layers;

        private event Action<IAnimatedForm> _onAnimationStarted;

        public event Action<IAnimatedForm> AnimationStarted
        {
            add { _onAnimationStarted += value; }
            remove { _onAnimationStarted -= value; }
        }

        private event Action<IAnimatedForm> _onAnimationEnded;

        public event Action<IAnimatedForm> AnimationEnded
        {
            add { _onAnimationEnded += value; }
            remove { _onAnimationEnded -= value; }
        }

        /// <summary>
        /// Set at an animation's start and cleared after its finish steps; FormManager ignores back
        /// and close requests while it is true.
        /// </summary>
        private readonly BoolProperty _animating = new BoolProperty();
        public ReadProperty<bool> Animating { get { return _animating; } }

        protected abstract void SetLockClick(bool value);

        protected FormsController(LayerManager layers)
        {
            Layers = layers;
        }

        protected void OnAnimOpenStarted(IAnimatedForm form)
        {
            form.AnimatingState = FormAnimationStates.Opening;
            _animating.Set(true);
            if (_onAnimationStarted != null)
            {
                _onAnimationStarted(form);
            }
        }

        /// <summary>
        /// Animating is cleared only after onOpened has run, so a callback that checks Animating
        /// still sees true.
        /// </summary>
        protected void OnAnimOpenFinished(Action onOpened, IAnimatedForm form)
        {
            form.AnimatingState = FormAnimationStates.None;
            OnOpenFinished(onOpened);
            _animating.Set(false);
            if (_onAnimationEnded != null)
            {
                _onAnimationEnded(form);
            }
        }

        /// <summary>
        /// Shared by both paths: unlocks clicks, hides the layers under the forms layer once the
        /// new form is shown, then runs the callback.
        /// </summary>
        protected void OnOpenFinished(Action onOpened)
        {
            SetLockClick(false);
            Layers.HideLower(LayerId.Forms);
            if (onOpened != null)
            {
                onOpened();
            }
        }

        protected void OnAnimCloseStart(IAnimatedForm form)
        {
            form.AnimatingState = FormAnimationStates.Closing;
            _animating.Set(true);
            if (_onAnimationStarted != null)
            {
                _onAnimationStarted(form);
            }
        }

        /// <summary>
        /// Follows the same order as opening: the form is closed and the callback run before
        /// Animating is cleared and AnimationEnded is raised.
        /// </summary>
        protected void OnAnimCloseFinished(IAnimatedForm form, Action onClosed)
        {
            if (form != null)
            {
                form.AnimatingState = FormAnimationStates.None;
            }
            OnCloseFinished(onClosed, form);
            _animating.Set(false);
            if (_onAnimationEnded != null)
            {
                _onAnimationEnded(form);
            }
        }

        /// <summary>
        /// The form's own Close runs only at the end of the transition, whereas Open runs before
        /// any opening animation starts.
        /// </summary>
        protected void OnCloseFinished(Action onClosed, IForm form)
        {
            if (form != null)
            {
                form.Close();
            }
            SetLockClick(false);
            if (onClosed != null)
            {
                onClosed();
            }
        }
    }

    public class FormControllerImpl : FormsController
    {
        /// <summary>
        /// Animation controller found on the forms layer. It is cached and dropped on scene unload,
        /// so the next access looks it up in the new scene.
        /// </summary>
        private IAnimationFormController _fac;

        public FormControllerImpl(LayerManager layers) : base(layers)
        {
            AppViewModel.OnSceneUnloading += () =>
            {
                _fac = null;
            };
        }

        private IAnimationFormController Controller
        {
            // A null lookup result is not cached, so the search repeats on each access until a
            // controller exists.
            get { return _fac ?? (_fac = FetchFAC()); }
        }

        /// <summary>
        /// Locking turns the controller's click handling off, hence the negation; nothing happens
        /// without animation enabled and a controller.
        /// </summary>
        protected override void SetLockClick(bool value)
        {
            if (EnableFormAnimation && Controller != null)
            {
                Controller.SetClickActive(!value);
            }
        }
        
        /// <summary>
        /// The form receives its state before any animation. Forms that do not implement
        /// IAnimatedForm, or have UseAnimation off, finish at once.
        /// </summary>
        public void OpenForm(IForm form, FormOpenMethod method, object state, Action onOpened = null)
        {
            SetLockClick(true);
            form.Open(state);
            if (EnableFormAnimation && Controller != null)
            {
                var ownAnim = form as IAnimatedForm;
                if (ownAnim != null && ownAnim.UseAnimation)
                {
                    // The start handler runs before the animation is requested, so a controller
                    // that finishes synchronously still ends with Animating cleared.
                    OnAnimOpenStarted(ownAnim);
                    Controller.AnimateOpenForm(ownAnim, method, () => OnAnimOpenFinished(onOpened, ownAnim));
                    return;
                }
            }
            OnOpenFinished(onOpened);
        }
        
        /// <summary>
        /// Mirrors OpenForm: the close callback runs after the animation, or immediately when there
        /// is none.
        /// </summary>
        public void CloseForm(IForm form, FormOpenMethod method, Action onClosed = null)
        {
            SetLockClick(true);
            if (EnableFormAnimation && Controller != null)
            {
                var ownAnim = form as IAnimatedForm;
                if (ownAnim != null && ownAnim.UseAnimation)
                {
                    OnAnimCloseStart(ownAnim);
                    Controller.AnimateCloseForm(ownAnim, method, () => OnAnimCloseFinished(ownAnim, onClosed));
                    return;
                }
            }
            OnCloseFinished(onClosed, form);
        }
        
        private IAnimationFormController FetchFAC()
        {
            // Looks the controller up as a child component of the forms layer.
            return Layers.GetChildComponent(LayerId.Forms, typeof (IAnimationFormController)) as IAnimationFormController;
        }
    }
}
