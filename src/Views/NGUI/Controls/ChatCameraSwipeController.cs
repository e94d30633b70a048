/*
 * Swipes horizontally between chat pages and lets vertical drags scroll the current page through a
 * draggable camera. The first drag delta of a gesture decides its axis. Vertical gestures hand
 * control to DraggableCamera; horizontal ones place the neighbouring pages beside the current one
 * and move the shared Container through the base swipe logic. A page change from a swipe or from
 * the view model's CurrentTab tweens the Container to the new page and keeps the tab and page
 * index in step. Each page stores its vertical offset from the camera, so its scroll position is
 * restored when it slides back into view.
 */
using Assets.Dependencies.Utility;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Base.Common.Animations;
using Assets.Views.Base.Common.Bindings;
using Assets.Views.NGUI.Extensions.Cameras;
using Assets.Views.NGUI.Extensions.Swipe;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


namespace Assets.Views.NGUI.Controls {

    /*===========================================================================*/
    public class ChatCameraSwipeController : SwipeMoveController {

		#region Constants

        /// <summary>
        /// Swipe distance threshold as a fraction of page width. With a 600-wide page, a swipe must
        /// travel 210 units.
        /// </summary>
        private const float MinDistanceCoefficient = 0.35f;
        private const float MinTimeResponse = 0.35f;

		#endregion

		#region Enums

        /// <summary>
        /// The gesture axis is locked on the first drag of a press. It is reset to None when a
        /// position update finishes, or when a release neither swipes nor matches Movement.
        /// </summary>
        public enum Move {
            Horizontal,
            Vertical,
            None
        }

		#endregion

		#region Fields

        public DraggableCamera DraggableCamera;
        private SpringPosition _spring;
        public List<ChatPage> Pages;
        public CameraDownSlider DownSlider;

        protected Move CurrentMove = Move.None;

        public UIWidget CommonContainer;
        public int Offset;
        public ChatMessagesReader MessagesReader;

        /// <summary>
        /// Page i stands for tab ChatTabs[i], so Pages must follow this order. IndexOf maps a tab
        /// to a page, and indexing maps a page back to a tab.
        /// </summary>
        protected List<int> ChatTabs = new List<int> { (int)Assets.ViewModel.Base.Controls.MainScene.ChatTab.World, (int)Assets.ViewModel.Base.Controls.MainScene.ChatTab.Alliance, (int)Assets.ViewModel.Base.Controls.MainScene.ChatTab.Battle, (int)Assets.ViewModel.Base.Controls.MainScene.ChatTab.Trade, (int)Assets.ViewModel.Base.Controls.MainScene.ChatTab.Private};

		private int _currentPageIndex;
		/// <summary>
		/// Both flags are set on every press. Each is cleared the first time a drag heads in the
		/// direction that reveals that neighbour, so the neighbour is repositioned once per press.
		/// </summary>
		private bool _isDirtyNextContainersPosition;
        private bool _isDirtyPrevContainersPosition;
		
		#endregion

		#region Data

        /// <summary>
        /// Target for the Container tween: the current page widget's coordinate along the swipe
        /// axis, keeping the Container's own coordinate on the other axis.
        /// </summary>
        protected override Vector3 DestinationPosition {
            get {
                if (Pages.Count == 0) {
                    return Vector3.zero;
                }
                return new Vector3(
                        Movement == Assets.Views.NGUI.Extensions.Swipe.SwipeController.Movements.Horizontal ? Pages[CurrentIndex].Widget.transform.position.x : Container.transform.position.x,
                        Movement == Assets.Views.NGUI.Extensions.Swipe.SwipeController.Movements.Vertical ? Pages[CurrentIndex].Widget.transform.position.y : Container.transform.position.y);
			}
		}

		private int CurrentIndex {
            get {
                return _currentPageIndex;
            }
            // Setting the index also points MessagesReader at the new page's list, so the value
            // must be a valid index into Pages.
            set {
                _currentPageIndex = value;
                if (MessagesReader) {
                    MessagesReader.ItemsContainer = Pages[CurrentIndex].ContextListBinding.gameObject;
                }
            }
        }

        #endregion

        #region SwipeMoveController impelmentation

        protected override void OnEnabling() {
            // Handlers are attached before the empty-page check, which matches OnDisable detaching
            // them without checking Pages.
            AppViewModel.MainScene.Context.Chat.CurrentTab.OnChange += OnTabChanged;
            AppViewModel.MainScene.Context.Chat.RegionalChatLanaguage.OnChange += OnChatRegionChanged;

            if (Pages.Count == 0) {
                return;
            }
            base.OnEnabling();
            Movement = Assets.Views.NGUI.Extensions.Swipe.SwipeController.Movements.Horizontal;
            InitContainers();

            var tab = (int)AppViewModel.MainScene.Context.Chat.CurrentTab.Value;
            // Tabs not in the list fall back to Alliance; a tab past the configured pages keeps the
            // current page.
            var tabIndex = ChatTabs.IndexOf(ChatTabs.Contains(tab) ? tab : (int)ChatTab.Alliance);
            if (Pages.Count > tabIndex) {
                CurrentIndex = tabIndex;
            }
            // Clearing the first page's saved offset makes RefreshContainer reset it to minus half
            // a camera height the next time it is placed.
            if (Pages[0] != null) {
                Pages[0].Position = null;
            }

            // Shows only the current page and snaps the Container to it without a tween.
            RefreshParameters();
            var page = Pages[_currentPageIndex];
            if (page.ContextListBinding) {
                page.ContextListBinding.gameObject.SetActive(true);
            }
        }

        protected void InitContainers() {
            if (Pages.Count == 0) {
                return;
            }
            MinDistanceResponseValue = Pages[CurrentIndex].Widget.width * MinDistanceCoefficient;
            MinTimeResponseValue = MinTimeResponse;

            if (Tweener) {
                // Each finished tween calls OnTabChanged one frame later, which moves to the view
                // model's current tab if it changed during the tween.
                Tweener.SetOnFinished(OnTweenFinish);
            }

        }

        protected void OnDisable() {
            if (!AppViewModel.MainScene.IsInitialized) {
                return;
            }
            AppViewModel.MainScene.Context.Chat.CurrentTab.OnChange -= OnTabChanged;
            AppViewModel.MainScene.Context.Chat.RegionalChatLanaguage.OnChange -= OnChatRegionChanged;
        }

        /// <summary>
        /// Drags are ignored while a page tween runs. The first call of a gesture picks the axis
        /// from the larger delta component and then recurses once to handle the same delta under
        /// that axis. On horizontal drags, neighbours are repositioned before the limit check, and
        /// the delta is negated before it reaches the base swipe logic.
        /// </summary>
        public override void OnDrag(Vector2 delta) {
            if (Tweener && Tweener.enabled) {
                return;
            }

            if (CurrentMove == Move.Vertical) {
                SetVerticalMode(true);
            } else if (CurrentMove == Move.None) {
                // For example, delta (3, -5) gives Vertical because 3 < 5.
                CurrentMove = System.Math.Abs(delta.x) > System.Math.Abs(delta.y) ? Move.Horizontal : Move.Vertical;
                OnDrag(delta);
            } else {
                SetVerticalMode(false);
                RefreshContainers(delta.x > 0);
                if (!CheckDragAbility(-delta)) {
                    return;
                }
                base.OnDrag(-delta);
            }
        }

		/// <summary>
		/// Rejects a move that would carry the camera x past the next enabled page (positive delta)
		/// or the previous one (negative delta). With no neighbour on a side, the current page is
		/// that side's limit. With fewer than two active pages, all horizontal dragging is blocked.
		/// </summary>
		private bool CheckDragAbility(Vector2 delta) {
            if (Pages.Count(page => page.Widget.gameObject.activeSelf) <= 1) {
                return false;
            }
            // Subtracting the world point of the screen origin turns a screen delta into a
            // world-space displacement, not a position.
            delta = DraggableCamera.GetComponent<Camera>().ScreenToWorldPoint(delta) -
                    DraggableCamera.GetComponent<Camera>().ScreenToWorldPoint(Vector3.zero);
            var restrictor = DraggableCamera.gameObject.transform.position.x + delta.x;

            var currentPage = GetNextEnabledPage() ?? Pages[CurrentIndex];
            var restrictPage = currentPage.Widget.transform.position.x;
            if (restrictor > restrictPage && delta.x > 0) {
                return false;
            }

            currentPage = GetPrevEnabledPage() ?? Pages[CurrentIndex];
            restrictPage = currentPage.Widget.transform.position.x;
            if (restrictor < restrictPage && delta.x < 0) {
                return false;
            }

            return true;
        }


		/// <summary>
		/// The leaving page's offset is saved first, because SavePagePosition reads CurrentIndex
		/// before it changes. Right selects the next enabled page and Left the previous one. Any
		/// other direction returns without moving.
		/// </summary>
		public override void OnSwiped(SwipeController.Directions direction) {
			SavePagePosition();
	        switch (direction) {
		        case SwipeController.Directions.Right:
		            SetNextEnabledPageAsCurrent();
			        break;
		        case SwipeController.Directions.Left:
					SetPrevEnabledPageAsCurrent();
					break;
				default:
		            return;
	        }
	        UpdatePosition();
        }

        /// <summary>
        /// A release tries three things in order. First, a swipe that passes the base thresholds.
        /// Next, a tween back to the current page if the gesture ran along Movement; the two enums
        /// are compared by their underlying integers. Otherwise it only clears the axis lock.
        /// </summary>
        public override void OnPress(bool isPressed) {
            if (Tweener && Tweener.enabled) {
                return;
            }
            // Marks both neighbours for repositioning on the next horizontal drags of this press.
            _isDirtyNextContainersPosition = true;
            _isDirtyPrevContainersPosition = true;
            if (isPressed) {
                base.OnPress(true);
            } else if (CanSwipe()) {
                OnSwiped(Direction);
            } else if ((int)Movement == (int)CurrentMove) {
		        UpdatePosition();
	        } else {
		        CurrentMove = Move.None;
	        }
        }

        private void OnTweenFinish() {
            StartCoroutine(TweenFinishCoroutine());
        }

        /// <summary>
        /// Does nothing when the page already matches the tab. Otherwise it saves the current
        /// offset. Unless a tween runs or the tab has no page, it then places the target page
        /// beside the current one on the correct side and tweens to it. A change skipped during a
        /// tween is picked up by the tween's finish handler a frame later.
        /// </summary>
        private void OnTabChanged() {
            var tab = (int)AppViewModel.MainScene.Context.Chat.CurrentTab.Value;
            var newTabIndex = ChatTabs.IndexOf(ChatTabs.Contains(tab) ? tab : (int)ChatTab.Alliance);
            if (CurrentIndex == newTabIndex) {
                return;
            }

			SavePagePosition();
			if (Tweener && Tweener.enabled) {
                return;
            }
            if (Pages.Count <= newTabIndex) {
                return;
            }
            // True when the new page comes later, which shifts it by a positive local x.
            RefreshContainer(Pages[newTabIndex], newTabIndex > CurrentIndex);

            CurrentIndex = newTabIndex;
			UpdatePosition();
        }
        #endregion

        #region Event handlers

        private void OnChatRegionChanged() {
            // Snaps the current list to its bottom when the regional chat language changes.
            DownSlider.Exec();
        }

        #endregion

        #region CoroutineHandlers
        private IEnumerator TweenFinishCoroutine() {
            yield return null;
            OnTabChanged();
        }
        #endregion

        #region Corountines

        /// <summary>
        /// Runs RefreshParameters at the end of the frame after a position update finishes.
        /// </summary>
        private IEnumerator OnFinish() {
            yield return new WaitForEndOfFrame();
            RefreshParameters();
        }

        private void RefreshContainers(bool next) {
            if (_isDirtyPrevContainersPosition) {
                if (next) {
                    RefreshContainer(GetPrevEnabledPage(), false);
                    _isDirtyPrevContainersPosition = false;
                }
            }

            if (_isDirtyNextContainersPosition) {
                if (!next) {
                    RefreshContainer(GetNextEnabledPage(), true);
                    _isDirtyNextContainersPosition = false;
                }
            }
        }

        /// <summary>
        /// Places a page beside the current one, at its saved vertical offset from the camera. The
        /// offset is capped at minus half a camera height and floored at tempHeight. For example,
        /// camera height 10 and page height 30 give delta 5 and tempHeight -25. An unsaved offset
        /// or -2 becomes -5, and -40 becomes -25.
        /// </summary>
        private void RefreshContainer(ChatPage page, bool after) {
            if (page == null) {
                return;
			}
            var corners  = page.Widget.worldCorners;
			float delta = DownSlider.Slider.CameraHeight / 2;
            float tempHeight = -(corners[1].y - corners[0].y - delta);

            if (!page.Position.HasValue || page.Position > -delta) {
                page.Position = -DownSlider.Slider.CameraHeight / 2;
            } else if (page.Position < tempHeight) {
                page.Position = tempHeight;
            }

            // The world position sets the vertical placement. The local x shift of one page width
            // plus Offset on each side then puts the page beside the current one.
            var newPos = new Vector3(Pages[CurrentIndex].Widget.transform.position.x, DraggableCamera.GetComponent<Camera>().transform.position.y + page.Position.Value);
            page.Widget.transform.position = newPos;

            newPos = page.Widget.transform.localPosition;
			newPos.x += (after ? 1 : -1) * (page.Widget.width + Offset * 2);
			page.Widget.transform.localPosition = newPos;

            // Pages hidden by RefreshParameters are made visible, and their list activated, before
            // they slide into view.
            if (page.Widget) {
                page.Widget.alpha = 1.0f;
            }
            if (page.Background) {
                page.Background.alpha = 1.0f;
            }
            if (page.ContextListBinding) {
                page.ContextListBinding.gameObject.SetActive(true);
            }
        }


        /// <summary>
        /// Tweens only when MustUpdate allows it. Otherwise it finishes at once, so CurrentMove is
        /// still reset and the parameters refreshed.
        /// </summary>
        public override void UpdatePosition() {
            if (Container != null && Tweener != null && MustUpdate()) {
				Tweener.worldSpace = true;
				TweenPosition.Begin(Container.gameObject, Tweener.duration, DestinationPosition, Tweener.animationCurve).AddOnFinished(OnFinishUpdatePosition);
            } else {
                OnFinishUpdatePosition();
            }
        }
        
        protected override void OnFinishUpdatePosition() {
			CurrentMove = Move.None;
			// The Unity null check skips the coroutine if this component has been destroyed.
			if (this) {
                StartCoroutine(OnFinish());
			}
        }
        
        #endregion

        #region Private

        /// <summary>
        /// Shows only the current page and its background, retargets the down slider to that page's
        /// list and constraint, and snaps the Container to DestinationPosition without a tween.
        /// </summary>
        private void RefreshParameters() {
            if (Pages == null || Pages.Count == 0 || !DownSlider || !DownSlider.Slider) {
                return;
            }
            for (int i = 0; i < Pages.Count; i++) {
                var page = Pages[i];
                if (page.Widget) {
                    page.Widget.alpha = CurrentIndex == i ? 1.0f : 0.0f;
                }
                if (page.Background) {
                    page.Background.alpha = CurrentIndex == i ? 1.0f : 0.0f;
                }
            }
            var cp = Pages[CurrentIndex];

            if (cp == null) {
                return;
            }
            if (cp.ContextListBinding) {
                DownSlider.SetNewSettings(cp.ContextListBinding, cp.Constraint);
            }
            Container.transform.position = DestinationPosition;
        }

        private void SavePagePosition() {
            var page = Pages[CurrentIndex];
			if (page.Widget) {
			    // Stored relative to the camera y, the same frame RefreshContainer uses to restore
			    // it.
			    page.Position = page.Widget.transform.position.y - DraggableCamera.transform.position.y;
            }
        }

        /// <summary>
        /// Vertical mode turns on the draggable camera for scrolling. Horizontal mode turns it off
        /// and limits its spring to vertical motion.
        /// </summary>
        private void SetVerticalMode(bool vertical) {
            if (!DraggableCamera) {
                return;
            }
            DraggableCamera.enabled = vertical;
            if (vertical) {
                return;
            }
            if (!_spring) {
                _spring = DraggableCamera.GetComponent<SpringPosition>();
            }
            if (_spring) {
                _spring.DirectionConstraint = SpringPosition.Direction.Vertical;
            }
        }

        /// <summary>
        /// Returns the first page after the current one whose widget object is itself active, or
        /// null if none follows.
        /// </summary>
        private ChatPage GetNextEnabledPage() {
            for (int i = CurrentIndex + 1; i < Pages.Count; ++i) {
                UIWidget widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf) {
                    return Pages[i];
                }
            }
            return null;
        }

        private ChatPage GetPrevEnabledPage() {
            for (int i = CurrentIndex - 1; i >= 0; --i) {
                UIWidget widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf) {
                    return Pages[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Skips inactive pages. CurrentIndex changes before the tab is set, so any OnTabChanged
        /// call then finds a matching index and returns early. Pages beyond ChatTabs change no tab.
        /// </summary>
        private void SetNextEnabledPageAsCurrent() {
            for (int i = CurrentIndex + 1; i < Pages.Count; ++i) {
                UIWidget widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf) {
                    CurrentIndex = i;
                    if (i < ChatTabs.Count) {
                        AppViewModel.MainScene.Context.Chat.CurrentTab.Set((ChatTab)ChatTabs[i]);
                    }
                    return;
                }
            }
        }

        private void SetPrevEnabledPageAsCurrent() {
            for (int i = CurrentIndex - 1; i >= 0; --i) {
                UIWidget widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf) {
                    CurrentIndex = i;
                    if (i < ChatTabs.Count) {
                        AppViewModel.MainScene.Context.Chat.CurrentTab.Set((ChatTab)ChatTabs[i]);
                    }
                    return;
                }
            }
        }

        #endregion

		#region Nested types

		/// <summary>
		/// Page set up in the inspector. Widget is moved and faded, Constraint bounds scrolling
		/// through the down slider, and Position holds the widget's saved y offset from the camera,
		/// null until first saved or placed.
		/// </summary>
		[Serializable]
        public class ChatPage {
			#region Fields
 
            public UIWidget Widget;
            public UIWidget Background;
			public UIWidget Constraint;
            public Assets.Views.Base.Common.Bindings.ContextListBinding ContextListBinding;
            [HideInInspector]
            public float? Position;

			#endregion
        }

        #endregion

    }
}
