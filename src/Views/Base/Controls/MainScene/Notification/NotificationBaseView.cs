/*
 * Drives one popup that shows notifications from the shared notifications context one at a time.
 * Awake binds the context, Start runs Init once to fetch the widget, height tween and audio source
 * from Popup, and SubscribeView routes queue and close events to TryDequeueNotification and Close.
 * Each notification moves through None, Opening, Display and Closing: the tween opens it, a
 * coroutine dequeues it, plays a sound, waits DisplayDuration seconds and reverses the tween, and
 * the closed end schedules the next dequeue. ViewState decides whether closing skips the reverse
 * animation and whether the chain goes on.
 */
using System;
using System.Collections;
using System.Linq;

using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.NotificationPopup;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.Base.Common.Swipe;

using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Notification
{
    /// <summary>
    /// Base class for UI notifications.
    /// </summary>
    public class NotificationBaseView : BaseView
    {
        /// <summary>
        /// Enabled while subscribed to the context; Disabled after UnSubscribeView, which makes
        /// closing skip the reverse tween and stops the chain after a close.
        /// </summary>
        protected enum NotificationViewState
        {
            Enabled,
            Disabled
        }

        /// <summary>
        /// Duration of appear/disappear animation
        /// </summary>
        public float AnimationDuration = 1f;

        /// <summary>
        /// Duration of forced close tween
        /// </summary>
        public float SwipeTweenerDuraion = .1f;
        
        /// <summary>
        /// Final height of notification
        /// </summary>
        public int TargetHeight = 155;

        /// <summary>
        /// Display time
        /// </summary>
        public int DisplayDuration = 4;

        /// <summary>
        /// When set, each dequeue attempt skips the whole queue instead of showing anything.
        /// </summary>
        public bool SkipNotifications;

        /// <summary>
        /// Link to notification window
        /// </summary>
        public GameObject Popup;

        /// <summary>
        /// Link to content, will be activeted in a fil time
        /// </summary>
        public GameObject Content;

        /// <summary>
        /// Link to swipe controller - to intercept user actions
        /// </summary>
        public SwipeController SwipeController;

        /// <summary>
        /// Used as first frame height
        /// </summary>
        public int StartHeight;

        /// <summary>
        /// Guards Init so the components are fetched and the tween finish handler is added once.
        /// </summary>
        [NonSerialized] private bool _isInited;

        [NonSerialized] private UIWidget _widget;

        [NonSerialized] 
        protected TweenHeight Tween;

        [NonSerialized] private AudioSource _audioSource;

        protected NotificationViewState ViewState;

        /// <summary>
        /// Position of the popup in its show cycle; Close, TryDequeueNotification and
        /// OnAnimationFinished branch on it, and SubscribeView resets it to None.
        /// </summary>
        private NotificationDisplayState _notificationState;

        /// <summary>
        /// Link to notifications context
        /// </summary>
        public new NotificationsContext Context { get; private set; }

        public sealed override bool HoldsContext
        {
            get { return false; }
        }
        
        /// <summary>
        /// The hiding property and the base property get the same context before base.Awake runs,
        /// so base setup and the subclass OnAwake both see it set.
        /// </summary>
        protected sealed override void Awake()
        {
            //init context
            base.Context = Context = AppViewModel.MainScene.Context.Notifications;
            base.Awake();
            OnAwake();
        }

        /// <summary>
        /// Base class call Bind(), You can override this method or use OnAwake() for plan initalization logic
        /// </summary>
        protected sealed override void OnEnabled()
        {
            Bind();
        }

        /// <summary>
        /// Base class call Unbind(), You can override this method or use OnDestroy() for clean up
        /// </summary>
        protected sealed override void OnDisabled()
        {
            Unbind();
        }

        protected override void OnDestroy()
        {
            UnSubscribeView();
            base.OnDestroy();
        }

        protected virtual void Bind()
        {
        }

        protected virtual void Unbind()
        {
        }

        protected virtual void OnAwake()
        {
        }

        protected virtual void Start()
        {
            if (!_isInited)
                Init();
        }

        /// <summary>
        /// Throws if Popup or Content is unset or Popup lacks a UIWidget, TweenHeight or
        /// AudioSource; the tween is then set to grow from StartHeight to TargetHeight over
        /// AnimationDuration, and OnAnimationFinished handles both ends of it.
        /// </summary>
        private void Init()
        {
            if (_isInited)
                return;

            if (SwipeController != null)
                SwipeController.Swiped += OnSwipe;

            if (Popup == null)
                throw new NullReferenceException("Game object for NotificationPopup is not set");
            if (Content == null)
                throw new NullReferenceException("Game object for NotificationPopup content is not set");

            _widget = Popup.GetComponent<UIWidget>();
            if (_widget == null)
                throw new NullReferenceException("Game object for NotificationPopup must containe UIWidget");

            Tween = Popup.GetComponent<TweenHeight>();
            if (Tween == null)
                throw new NullReferenceException("Game object for NotificationPopup must containe TweenHeight");

            _audioSource = Popup.GetComponent<AudioSource>();
            if (_audioSource == null)
                throw new NullReferenceException("Game object for NotificationPopup must containe AudioSource");

            _isInited = true;

            Tween.from = StartHeight;
            Tween.to = TargetHeight;
            Tween.duration = AnimationDuration;

            Tween.AddOnFinished(OnAnimationFinished);
        }
        
        /// <summary>
        /// Hooks queue additions and close requests and, once the main scene is initialized,
        /// changes of the auto-opening conditions, so a notification queued while those conditions
        /// are false gets another dequeue attempt when they change.
        /// </summary>
        protected void SubscribeView()
        {
            if (AppViewModel.MainScene.IsInitialized)
                AppViewModel.MainScene.Context.AutoFirstOpening.ConditionsSatisfied.OnChange += TryDequeueNotification;

            Context.OnNotificationAdded += TryDequeueNotification;
            Context.OnClose += Close;
            _notificationState = NotificationDisplayState.None;

            ViewState = NotificationViewState.Enabled;
        }
        
        /// <summary>
        /// Marking the view Disabled makes an in-flight close finish without the reverse tween and
        /// without scheduling the next dequeue.
        /// </summary>
        protected void UnSubscribeView()
        {
            if (AppViewModel.MainScene.IsInitialized)
                AppViewModel.MainScene.Context.AutoFirstOpening.ConditionsSatisfied.OnChange -= TryDequeueNotification;


            if (Content != null)
            {
                Context.OnNotificationAdded -= TryDequeueNotification;
                Context.OnClose -= Close;
            }

            ViewState = NotificationViewState.Disabled;
        }

        /// <summary>
        /// appear animator
        /// </summary>
        private IEnumerator StartAppearAnimation()
        {
            // Content stays hidden while the popup grows; one frame passes after activating the
            // popup before the tween plays forward.
            _notificationState = NotificationDisplayState.Opening;

            Popup.SetActive(true);
            Content.SetActive(false);

            yield return null;
            Tween.PlayForward();
        }

        /// <summary>
        /// disapear animator
        /// </summary>
        private IEnumerator StartDisappearAnimation()
        {
            // The notification leaves the queue as soon as it is fully shown, so the next peek
            // sees the following one; the sound plays only when the main scene reports sound
            // enabled.
            Context.DequeueNotification();

            if (AppViewModel.MainScene != null &&
                (bool) AppViewModel.MainScene.Context.IsSoundEnabled)
            {
                _audioSource.Play();
            }

            // With DisplayDuration 4 the content stays visible for four seconds before Disappear.
            yield return new WaitForSeconds(DisplayDuration);
            Disappear();
        }

        /// <summary>
        /// A disabled view skips the reverse tween and runs the close-finished step at once.
        /// </summary>
        private void Disappear()
        {
            _notificationState = NotificationDisplayState.Closing;

            Content.SetActive(false);

            // true disable 
            if (ViewState == NotificationViewState.Disabled)
            {
                OnCloseAnimationFinished();
            }
            else
            {
                Tween.PlayReverse();
            }
        }

        /// <summary>
        /// The tween calls this at both ends; the Closing state tells the reverse end from the
        /// forward end.
        /// </summary>
        public void OnAnimationFinished()
        {
            if (_notificationState == NotificationDisplayState.Closing)
            {
                OnCloseAnimationFinished();
            }
            else
            {
                OnOpenAnimationFinished();
            }
        }

        public void OnOpenAnimationFinished()
        {
            _notificationState = NotificationDisplayState.Display;
            Content.SetActive(true);

            StartCoroutine(StartDisappearAnimation());
        }

        /// <summary>
        /// Hides the popup and, for an enabled view only, tries the next notification one frame
        /// later.
        /// </summary>
        public void OnCloseAnimationFinished()
        {
            _notificationState = NotificationDisplayState.None;
            
            Popup.SetActive(false);

            if (ViewState == NotificationViewState.Disabled)
                return;
                
            StartCoroutine(DelayTryDequeueNotification());
        }

        protected IEnumerator DelayTryDequeueNotification()
        {
            yield return null;
            TryDequeueNotification();
        }

        private IEnumerator DelayClose()
        {
            yield return null;
            Close(true);
        }

        /// <summary>
        /// Does nothing before Init has fetched the tween; otherwise closes as a manual action.
        /// </summary>
        public void CloseExternally()
        {
            if (Tween)
                Close(true);
        }

        /// <summary>
        /// Order matters. If the popup is in one of NotificationHelper's interruptible states and
        /// the context allows interruption, the current notification is closed next frame and the
        /// close chain dequeues again. Otherwise, if SkipNotifications is set or the rules reject
        /// the current type for the open form, the whole queue is skipped. Only then does the popup
        /// open, and only when auto-opening conditions hold, nothing is showing and
        /// PeekNotification returns true.
        /// </summary>
        protected void TryDequeueNotification()
        {
            if (NotificationHelper.DisplayStatesForInterruption.Contains(_notificationState) &&
                Context.DisplayMode == NotificationDisplayMode.InterruptionAllowed)
            {
                StartCoroutine(DelayClose());
                return;
            }

            var notAllowed = SkipNotifications || (UINotificationRules.Instance != null &&
                                                   !UINotificationRules.Instance.CheckIsNotificationAllowed(
                                                       Context.CurrentNotificationTypeId));

            if (notAllowed)
            {
                Context.SkipAllNotifications();
                return;
            }
            
            var needPopup = CheckNeedToDisplayNotification();

            if (!needPopup) return;
            if (!Context.PeekNotification()) return;

            StartCoroutine(StartAppearAnimation());
        }

        /// <summary>
        /// False while the main scene context is missing or its auto-first-opening conditions are
        /// unsatisfied, so notifications wait in the queue; otherwise only an idle popup in state
        /// None may open.
        /// </summary>
        private bool CheckNeedToDisplayNotification()
        {
            if (AppViewModel.MainScene.Context == null ||
                !((bool) AppViewModel.MainScene.Context.AutoFirstOpening.ConditionsSatisfied))
            {
                return false;
            }
            return _notificationState == NotificationDisplayState.None;
        }

        /// <summary>
        /// Only a downward swipe dismisses the notification.
        /// </summary>
        private void OnSwipe(SwipeController.Directions direction)
        {
            if (direction != SwipeController.Directions.Down) return;
            Close(true);
        }

        /// <summary>
        /// Returns at once while already closing. From Opening, the tween is stopped and the state
        /// moved to Display, so Disappear takes the reverse path. From Display it falls straight
        /// through. StopAllCoroutines cancels the display timer and any delayed dequeue or close
        /// before Disappear starts the close.
        /// </summary>
        protected void Close(bool isManualAction)
        {
            switch (_notificationState)
            {
                case NotificationDisplayState.Closing:
                    return;
                // Nothing is shown: an enabled view has no popup to reverse; a disabled one still
                // stops its pending dequeue below.
                case NotificationDisplayState.None:
                    if (ViewState == NotificationViewState.Enabled) return;
                    break;
                case NotificationDisplayState.Opening:
                    if (Tween) Tween.Stop();
                    _notificationState = NotificationDisplayState.Display;
                    break;
            }

            // Short circuit
            StopAllCoroutines(); // stop other notifications
            Disappear();
        }
    }
}
