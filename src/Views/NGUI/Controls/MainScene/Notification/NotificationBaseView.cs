/*
 * Base for notification popups. Each instance takes the main scene's shared NotificationsContext
 * at Awake and, once subscribed, shows queued notifications one at a time through the states None,
 * Opening, Display, Closing and back to None. TryDequeueNotification starts the cycle when
 * conditions allow. The TweenHeight grows the popup, and its finish callback reveals the content,
 * dequeues the item, plays a sound and waits DisplayDuration seconds. The tween then reverses, and
 * its finish callback hides the popup and, while the view is enabled, tries the next item a frame
 * later. Close can cut the cycle short at any stage. Subclasses choose the layer and hook opening
 * and closing.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.NotificationPopup;
using Assets.Views.Base.Common;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Extensions.Swipe;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.MainScene.Notification
{
    public abstract class NotificationBaseView : BaseView, ILayerStateListener
    {
        public NotificationsContext Context { get; private set; }
        /// <summary>
        /// Context is taken from the app model in Awake, and HoldsContext is sealed to false for
        /// every subclass.
        /// </summary>
        public sealed override bool HoldsContext { get { return false; } }

        /// <summary>
        /// When set, any dequeue attempt that reaches the skip check discards the whole queue
        /// instead of showing anything.
        /// </summary>
        public bool SkipNotifications;

        public GameObject Popup;
        public GameObject Content;

        public SwipeController SwipeController;

        /// <summary>
        /// The popup height goes from StartHeight to TargetHeight over AnimationDuration seconds.
        /// These values are copied into the tween once, in Init, so later changes to the fields do
        /// not reach it. DisplayDuration is the number of seconds the content stays before closing.
        /// </summary>
        public int StartHeight;
        public float AnimationDuration = 1f;
        public float SwipeTweenerDuraion = 0.1f;
        public int TargetHeight = 155;
        public int DisplayDuration = 4;

        /// <summary>
        /// Guards Init so the swipe handler and the tween callback are attached only once.
        /// </summary>
        [NonSerialized] private bool _isInited;

        [NonSerialized] private UIWidget _widget;
        [NonSerialized] protected TweenHeight Tween;

        [NonSerialized] private AudioSource _audioSource;

        protected enum NotificationViewState
        {
            Enabled,
            Disabled
        }

        /// <summary>
        /// Set to Enabled by SubscribeView and to Disabled by UnSubscribeView, and Enabled by
        /// default. When Disabled, a close skips the reverse tween and no follow-up dequeue is
        /// started.
        /// </summary>
        protected NotificationViewState ViewState;
        
        //contextless and unbinded flag
        private NotificationDisplayState _notificationState;

        public abstract bool IsOnLayer(LayerId layerId);

        public abstract void Bind();

        public abstract void Unbind();

        /// <summary>
        /// Stores the context on both this property and the base one before base.Awake runs, then
        /// listens for layer state changes. Because Awake is sealed, subclasses use OnAwake
        /// instead.
        /// </summary>
        protected sealed override void Awake()
        {
            var context = AppViewModel.MainScene.Context.Notifications;
            Context = context;
            base.Context = context;
            base.Awake();
            AppViewModel.Layers.SubscribeOnLayersStateChange(this);
            OnAwake();
        }

        protected override void OnDestroy()
        {
            AppViewModel.Layers.UnsubscribeOnLayersStateChange(this);
            base.OnDestroy();
        }

        protected virtual void OnAwake()
        {
        }

        /// <summary>
        /// Init first runs here. It throws if Popup or Content is unset, or if Popup lacks a
        /// UIWidget, TweenHeight or AudioSource.
        /// </summary>
        protected virtual void Start()
        {
            if (!_isInited)
            {
                Init();
            }
        }

        private void Init()
        {
            if (_isInited)
            {
                return;
            }

            if (SwipeController != null)
            {
                SwipeController.Swiped += OnSwipe;
            }

            if (Popup == null)
            {
                throw new NullReferenceException("Game object for NotificationPopup is not set");
            }
            if (Content == null)
            {
                throw new NullReferenceException("Game object for NotificationPopup content is not set");
            }
            _widget = Popup.GetComponent<UIWidget>();
            if (_widget == null)
            {
                throw new NullReferenceException("Game object for NotificationPopup must containe UIWidget");
            }
            Tween = Popup.GetComponent<TweenHeight>();
            if (Tween == null)
            {
                throw new NullReferenceException("Game object for NotificationPopup must containe TweenHeight");
            }
            _audioSource = Popup.GetComponent<AudioSource>();
            if (_audioSource == null)
            {
                throw new NullReferenceException("Game object for NotificationPopup must containe AudioSource");
            }


            _isInited = true;

            // One finish callback serves both directions; OnAnimationFinished tells them apart by
            // the display state.
            Tween.from = StartHeight;
            Tween.to = TargetHeight;
            Tween.duration = AnimationDuration;

            Tween.AddOnFinished(OnAnimationFinished);
        }

        //it could be something like OnStart and OnEnabled. But we are goint to make them work with contextes
        public void SubscribeView()
        {

            // The auto-first-opening condition is only watched if the main scene is already
            // initialized. Otherwise only new notifications and close requests trigger this view.
            if (AppViewModel.MainScene.IsInitialized)
            {
                AppViewModel.MainScene.Context.AutoFirstOpening.ConditionsSatisfied.OnChange += TryDequeueNotification;
            }
            Context.OnNotificationAdded += TryDequeueNotification;
            Context.OnClose += Close;
            // Subscribing resets the display state to None, so any state left from an earlier
            // binding is dropped.
            _notificationState = NotificationDisplayState.None;
            ViewState = NotificationViewState.Enabled;
        }

        public void UnSubscribeView()
        {
            if (AppViewModel.MainScene.IsInitialized)
            {
                AppViewModel.MainScene.Context.AutoFirstOpening.ConditionsSatisfied.OnChange -= TryDequeueNotification;
            }
            if (Content != null)
            {
                Context.OnNotificationAdded -= TryDequeueNotification;
                Context.OnClose -= Close;
            }
            ViewState = NotificationViewState.Disabled;
        }

        /// <summary>
        /// Opening step: calls the NotificationOpened hook, shows the popup with its content
        /// hidden, and waits one frame before playing the tween forward. OnAnimationFinished
        /// continues from there.
        /// </summary>
        private IEnumerator StartAppearAnimation()
        {
            _notificationState = NotificationDisplayState.Opening;
            NotificationOpened();

            Popup.SetActive(true);
            Content.SetActive(false);
            yield return null;

            Tween.PlayForward();
        }

        /// <summary>
        /// Runs once the popup is fully open. The notification leaves the queue only now, after
        /// being peeked and shown. The sound plays when the scene has sound enabled, and Disappear
        /// follows after DisplayDuration seconds.
        /// </summary>
        private IEnumerator StartDisappearAnimation()
        {
            Context.DequeueNotification();
            if (AppViewModel.MainScene != null && AppViewModel.MainScene.Context.IsSoundEnabled)
            {
                _audioSource.Play();
            }

            yield return new WaitForSeconds(DisplayDuration);

            Disappear();
        }

        /// <summary>
        /// Moves to Closing and hides the content. A disabled view finishes the close at once
        /// instead of playing the tween in reverse.
        /// </summary>
        private void Disappear()
        {
            _notificationState = NotificationDisplayState.Closing;
            if (Content != null)
            {
                Content.SetActive(false);
            }

            if (ViewState == NotificationViewState.Disabled)
            {
                OnCloseAnimationFinished();
                return;
            }

            if (Tween != null)
            {
                Tween.PlayReverse();
            }
        }

        /// <summary>
        /// Any state other than Closing is treated as the end of the forward run.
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
        /// Returns to None, calls the closed hook and hides the popup. While the view is enabled,
        /// the next item is tried a frame later, which chains through the queue until it is empty
        /// or conditions fail.
        /// </summary>
        public void OnCloseAnimationFinished()
        {
            _notificationState = NotificationDisplayState.None;
            NotificationClosed();
            Popup.SetActive(false);

            if (ViewState == NotificationViewState.Disabled)
            {
                return;
            }

            StartCoroutine(DelayTryDequeueNotification());
        }

        protected IEnumerator DelayTryDequeueNotification()
        {
            yield return null;
            TryDequeueNotification();
        }

        /// <summary>
        /// Defers Close by one frame; TryDequeueNotification uses this to interrupt a notification
        /// that is showing.
        /// </summary>
        private IEnumerator DelayClose()
        {
            yield return null;
            Close(true);
        }

        /// <summary>
        /// Does nothing until Init has found the TweenHeight; after that it closes as a manual
        /// action.
        /// </summary>
        public void CloseExternally()
        {
            if (Tween)
            {
                Close(true);
            }
        }
        
        /// <summary>
        /// Shared entry for every trigger: a new notification, a condition change, or the end of a
        /// close. The checks run in order: interruption, skipping, display conditions, then the
        /// queue peek.
        /// </summary>
        protected void TryDequeueNotification()
        {
            // If the current state is one listed for interruption and the context allows
            // interruption, the shown notification is closed a frame later instead of starting
            // another. When that close completes, it re-enters here for the next item.
            if (NotificationHelper.DisplayStatesForInterruption.Contains(_notificationState) &&
                Context.DisplayMode == NotificationDisplayMode.InterruptionAllowed)
            {
                StartCoroutine(DelayClose());
                return;
            }
            
            // Because && binds tighter than ||, skipping happens when SkipNotifications is set, or
            // when a UINotificationRules instance exists and rejects the current type for the open
            // form. In either case the whole queue is cleared.
            if (SkipNotifications || SingletonBehavior<UINotificationRules>.Instance != null && 
                !SingletonBehavior<UINotificationRules>.Instance.CheckIsNotificationAllowed(Context.CurrentNotificationTypeId))
            {
                Context.SkipAllNotifications();
                return;
            }

            bool needToDisplay = CheckNeedToDisplayNotification();
            if (!needToDisplay)
            {
                return;
            }

            // A false result ends the attempt. The item stays queued until StartDisappearAnimation
            // removes it.
            if (!Context.PeekNotification())
            {
                return;
            }

            StartCoroutine(StartAppearAnimation());
        }

        /// <summary>
        /// Display requires a main scene context whose auto-first-opening conditions are satisfied,
        /// and no notification in progress (state None).
        /// </summary>
        private bool CheckNeedToDisplayNotification()
        {
            if(AppViewModel.MainScene.Context == null || !AppViewModel.MainScene.Context.AutoFirstOpening.ConditionsSatisfied)
            {
                return false;
            }

            return _notificationState == NotificationDisplayState.None;
        }

        protected virtual void NotificationOpened()
        {
        }

        protected virtual void NotificationClosed()
        {
        }

        /// <summary>
        /// Only a downward swipe reacts, closing as a manual action.
        /// </summary>
        private void OnSwipe(SwipeController.Directions direction)
        {
            switch (direction)
            {
                case SwipeController.Directions.Down:
                    Close(true);
                    break;
            }
        }

        /// <summary>
        /// A popup that is already Closing is left alone. During Opening the tween is stopped and
        /// the state is moved to Display. Every path that continues stops all coroutines on this
        /// behaviour, which cancels a pending display wait, appear step or delayed dequeue, then
        /// calls Disappear.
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
                    if (ViewState == NotificationViewState.Enabled)
                    {
                        return;
                    }
                    break;
                case NotificationDisplayState.Opening:
                    if (Tween)
                    {
                        Tween.Stop();
                    }
                    _notificationState = NotificationDisplayState.Display;
                    break;
            }

            StopAllCoroutines();
            Disappear();
        }
    }
}
