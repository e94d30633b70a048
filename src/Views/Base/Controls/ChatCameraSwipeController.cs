/*
 * Swipes horizontally between chat pages by tweening Container to the current page, while vertical
 * drags go to DraggableCamera and scroll within a page. The first drag delta of a gesture fixes
 * its axis in CurrentMove. The current page is synced both ways with the chat view model's
 * CurrentTab through the ChatTabs index map. Before a page moves into view, RefreshContainer
 * places it beside the current page at its saved vertical offset. After each move,
 * RefreshParameters hides the other pages and rebinds DownSlider to the current page's list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Base.Common.Binding.Collections;
using Assets.Views.Base.Common.Cameras;
using Assets.Views.Base.Common.Swipe;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class ChatCameraSwipeController : SwipeMoveController {
        public enum Move {
            Horizontal,
            Vertical,
            None
        }
        /// <summary>
        /// Used by InitContainers: a swipe must cover 35% of the page width, so a 600-wide page
        /// needs 210 units.
        /// </summary>
        private const float MinDistanceCoefficient = 0.35f;
        private const float MinTimeResponse = 0.35f;
        public DraggableCamera DraggableCamera;
        public List<ChatPage> Pages;
        public CameraDownSlider DownSlider;
        public UIWidget CommonContainer;
        public int Offset;
        public ChatMessagesReader MessagesReader;

        /// <summary>
        /// Locks the drag axis from the first delta until a release or a finished move resets it to
        /// None.
        /// </summary>
        protected Move CurrentMove = Move.None;
        /// <summary>
        /// Maps page index i to chat tab id ChatTabs[i]; the reverse uses IndexOf.
        /// </summary>
        protected List<int> ChatTabs = new List<int>{0, 1, 2, 3, 4};

        protected override Vector3 DestinationPosition {
            get {
                if (Pages.Count == 0) {
                    return Vector3.zero;
                }
                // Only the coordinate of the active Movement follows the page; the other keeps the
                // container's own value.
                return new Vector3(Movement == Movements.Horizontal ? Pages[CurrentIndex].Widget.transform.position.x : Container.transform.position.x,
                                   Movement == Movements.Vertical ? Pages[CurrentIndex].Widget.transform.position.y : Container.transform.position.y);
            }
        }

        private int CurrentIndex {
            get { return _currentPageIndex; }
            set {
                _currentPageIndex = value;
                if (MessagesReader) {
                    // The reader scans the current page's list, so messages are only marked read
                    // there.
                    MessagesReader.ItemsContainer = Pages[CurrentIndex].ContextListBinding.gameObject;
                }
            }
        }

        private SpringPosition _spring;
        private int _currentPageIndex;
        /// <summary>
        /// Both flags are set on every press, so each side's neighbour is placed at most once per
        /// gesture.
        /// </summary>
        private bool _isDirtyNextContainersPosition;
        private bool _isDirtyPrevContainersPosition;

        protected override void OnEnabling () {
            // These subscriptions come before the empty check, so they are attached even when
            // there are no pages.
            AppViewModel.MainScene.Context.Chat.CurrentTab.OnChange += OnTabChanged;
            AppViewModel.MainScene.Context.Chat.RegionalChatLanaguage.OnChange += OnChatRegionChanged;
            if (Pages.Count == 0) {
                return;
            }
            base.OnEnabling();
            Movement = Movements.Horizontal;
            InitContainers();
            var tabId = AppViewModel.MainScene.Context.Chat.CurrentTab.Value;
            // Unknown tabs fall back to the Alliance tab's page; a tab past the configured pages
            // keeps the current page.
            var tabIndex = ChatTabs.IndexOf((int)(ChatTabs.Contains((int)tabId) ? tabId : ChatTab.Alliance));
            if (Pages.Count > tabIndex) {
                CurrentIndex = tabIndex;
            }
            if (Pages[0] != null) {
                // Clearing the first page's offset makes its next RefreshContainer start at the
                // top default.
                Pages[0].Position = null;
            }
            RefreshParameters();
            var currentPage = Pages[_currentPageIndex];
            if (currentPage.ContextListBinding) {
                currentPage.ContextListBinding.gameObject.SetActive(true);
            }
        }

        protected void InitContainers () {
            if (Pages.Count == 0) {
                return;
            }
            MinDistanceResponseValue = Pages[CurrentIndex].Widget.width * MinDistanceCoefficient;
            MinTimeResponseValue = MinTimeResponse;
            if (Tweener) {
                Tweener.SetOnFinished(OnTweenFinish);
            }
        }

        protected void OnDisable () {
            // Handlers are only removed while the main scene is initialized.
            if (!AppViewModel.MainScene.IsInitialized) {
                return;
            }
            AppViewModel.MainScene.Context.Chat.CurrentTab.OnChange -= OnTabChanged;
            AppViewModel.MainScene.Context.Chat.RegionalChatLanaguage.OnChange -= OnChatRegionChanged;
        }

        public override void OnDrag (Vector2 delta) {
            if (Tweener && Tweener.enabled) {
                return;
            }
            if (CurrentMove == Move.Vertical) {
                SetVerticalMode(true);
                return;
            }
            if (CurrentMove == Move.None) {
                // Whichever delta component is larger picks the axis, and the recursive call then
                // handles this same delta under that axis.
                CurrentMove = Math.Abs(delta.x) > Math.Abs(delta.y) ? Move.Horizontal : Move.Vertical;
                OnDrag(delta);
                return;
            }
            SetVerticalMode(false);

            // A rightward finger move (delta.x > 0) places the previous page on the left, and a
            // leftward move places the next page on the right.
            RefreshContainers(delta.x > 0);
            if (!CheckDragAbility(-delta)) {
                return;
            }
            // The delta is checked and passed on negated.
            base.OnDrag(-delta);
        }

        private bool CheckDragAbility(Vector2 delta) {
            // Fewer than two active pages means horizontal dragging is blocked.
            if (Pages.Count(page => page.Widget.gameObject.activeSelf) <= 1) {
                return false;
            }

            // Subtracting the world point of the screen origin leaves a world-space offset rather
            // than a position.
            delta = DraggableCamera.GetComponent<Camera>().ScreenToWorldPoint(delta) - DraggableCamera.GetComponent<Camera>().ScreenToWorldPoint(Vector3.zero);
            var dragX = DraggableCamera.gameObject.transform.position.x + delta.x;

            // With no neighbour in a direction, the current page's x is the limit, so the first
            // and last pages cannot be dragged past.
            var nextPage = GetNextEnabledPage() ?? Pages[CurrentIndex];
            var oldNextX = nextPage.Widget.transform.position.x;
            if (dragX > oldNextX && delta.x > 0) {
                return false;
            }

            var prevPage = GetPrevEnabledPage() ?? Pages[CurrentIndex];
            var oldPrevX = prevPage.Widget.transform.position.x;
            if (dragX < oldPrevX && delta.x < 0) {
                return false;
            }

            return true;
        }

        public override void OnSwiped (SwipeController.Directions direction) {
            // The leaving page's vertical offset is saved before CurrentIndex changes.
            SavePagePosition();
            switch (direction) {
                case Directions.Right:
                    SetNextEnabledPageAsCurrent();
                    break;
                case Directions.Left:
                    SetPrevEnabledPageAsCurrent();
                    break;
                default:
                    // Swipe directions other than left and right do nothing.
                    return;
            }
            UpdatePosition();
        }

        public override void OnPress (bool isPressed) {
            if (Tweener && Tweener.enabled) {
                return;
            }
            _isDirtyNextContainersPosition = true;
            _isDirtyPrevContainersPosition = true;
            if (isPressed) {
                base.OnPress(true);
            }
            else if (CanSwipe()) {
                OnSwiped(Direction);
            }
            else if ((int)Movement == (int)CurrentMove) {
                UpdatePosition();
            }
            else {
                CurrentMove = Move.None;
            }
        }

        private void OnTweenFinish () {
            // Waits one frame and then re-reads the tab, so a tab change dropped while the tween
            // ran is applied afterwards.
            StartCoroutine(TweenFinishCoroutine());
        }

        private void OnTabChanged () {
            var tabId = AppViewModel.MainScene.Context.Chat.CurrentTab.Value;
            var newIndex = ChatTabs.IndexOf((int)(ChatTabs.Contains((int)tabId) ? tabId : ChatTab.Alliance));
            // Already on the target page, so nothing moves and no offset is saved.
            if (CurrentIndex == newIndex) {
                return;
            }
            SavePagePosition();
            if (Tweener && Tweener.enabled) {
                return;
            }
            if (Pages.Count <= newIndex) {
                return;
            }
            // The target page is placed on the side matching the direction of travel before the
            // tween starts.
            RefreshContainer(Pages[newIndex], newIndex > CurrentIndex);
            CurrentIndex = newIndex;
            UpdatePosition();
        }

        void OnChatRegionChanged () {
            // Changing the regional chat snaps the list to its bottom.
            DownSlider.Exec();
        }

        private IEnumerator TweenFinishCoroutine () {
            yield return null;
            OnTabChanged();
        }

        private IEnumerator OnFinish () {
            yield return new WaitForEndOfFrame();
            RefreshParameters();
        }

        private void RefreshContainers (bool next) {
            if (_isDirtyPrevContainersPosition && next) {
                RefreshContainer(GetPrevEnabledPage(), false);
                _isDirtyPrevContainersPosition = false;
            }
            if (_isDirtyNextContainersPosition && !next) {
                RefreshContainer(GetNextEnabledPage(), true);
                _isDirtyNextContainersPosition = false;
            }
        }

        private void RefreshContainer (ChatPage page, bool after) {
            if (page == null) {
                return;
            }
            var corners = page.Widget.worldCorners;
            var viewportOffset = DownSlider.Slider.CameraHeight / 2;
            // Offsets run from -half camera height, the top, down to maxPagePosition. Example:
            // CameraHeight 10 and page height 30 give a range of -5 to -25, so null becomes -5,
            // -40 becomes -25, and -12 stays.
            var maxPagePosition = -(corners[1].y - corners[0].y - viewportOffset);

            if (!page.Position.HasValue || page.Position > -viewportOffset) {
                page.Position = -DownSlider.Slider.CameraHeight / 2;
            }
            else if (page.Position < maxPagePosition) {
                page.Position = maxPagePosition;
            }

            var point = new Vector3(Pages[CurrentIndex].Widget.transform.position.x, DraggableCamera.GetComponent<Camera>().transform.position.y+ page.Position.Value);
            // The page is first aligned in world space with the current page and the camera, then
            // shifted one page width plus twice Offset in local space; a 600 width and Offset 10
            // shift it 620.
            page.Widget.transform.position = point;

            point = page.Widget.transform.localPosition;
            point.x += (after ? 1 : -1) * (page.Widget.width + Offset*2);
            page.Widget.transform.localPosition = point;

            if (page.Widget) {
                page.Widget.alpha = 1;
            }
            if (page.Background) {
                page.Background.alpha = 1;
            }
            if (page.ContextListBinding) {
                page.ContextListBinding.gameObject.SetActive(true);
            }
        }

        public override void UpdatePosition () {
            // Without a tween, or when MustUpdate is false, the finish step runs at once.
            if (Container != null && Tweener != null && MustUpdate()) {
                Tweener.worldSpace = true;
                TweenPosition.Begin(Container.gameObject, Tweener.duration, DestinationPosition, Tweener.animationCurve).AddOnFinished(OnFinishUpdatePosition);
            }
            else {
                OnFinishUpdatePosition();
            }
        }

        protected override void OnFinishUpdatePosition () {
            CurrentMove = Move.None;
            // Guards against starting a coroutine on a destroyed component.
            if (this) {
                StartCoroutine(OnFinish());
            }
        }

        /// <summary>
        /// Shows only the current page, rebinds DownSlider to its list and constraint, and snaps
        /// Container with no tween.
        /// </summary>
        void RefreshParameters () {
            if (Pages == null || Pages.Count == 0 || !DownSlider || !DownSlider.Slider) {
                return;
            }
            for (var i = 0; i < Pages.Count; i++) {
                var page = Pages[i];
                if (page.Widget) {
                    page.Widget.alpha = CurrentIndex == i ? 1 : 0;
                }
                if (page.Background) {
                    page.Background.alpha = CurrentIndex == i ? 1 : 0;
                }
            }
            var currentPage = Pages[CurrentIndex];
            if (currentPage == null) {
                return;
            }
            if (currentPage.ContextListBinding) {
                DownSlider.SetNewSettings(currentPage.ContextListBinding, currentPage.Constraint);
            }
            Container.transform.position = DestinationPosition;
        }

        private void SavePagePosition () {
            var page = Pages[CurrentIndex];
            if (page.Widget) {
                // Stores the page's y relative to the camera, which RefreshContainer later clamps
                // and restores.
                page.Position = page.Widget.transform.position.y - DraggableCamera.transform.position.y;
            }
        }

        private void SetVerticalMode (bool vertical) {
            if (!DraggableCamera) {
                return;
            }

            // Vertical gestures hand control to the camera drag. Horizontal ones switch it off and
            // limit the spring to the vertical direction.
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

        [CanBeNull]
        private ChatPage GetNextEnabledPage () {
            for (var i = CurrentIndex + 1; i < Pages.Count; i++) {
                var widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf) {
                    return Pages[i];
                }
            }
            return null;
        }

        [CanBeNull]
        private ChatPage GetPrevEnabledPage () {
            for (var i = CurrentIndex-1; i >= 0; i--) {
                var widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf) {
                    return Pages[i];
                }
            }
            return null;
        }

        private void SetNextEnabledPageAsCurrent () {
            for (var i = CurrentIndex + 1; i < Pages.Count; i++) {
                var widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf) {
                    CurrentIndex = i;
                    if (i < ChatTabs.Count) {
                        // If this raises CurrentTab.OnChange, OnTabChanged finds the index already
                        // current and returns.
                        AppViewModel.MainScene.Context.Chat.CurrentTab.Set((ChatTab)ChatTabs[i]);
                    }
                    return;
                }
            }
        }

        private void SetPrevEnabledPageAsCurrent () {
            for (var i = CurrentIndex - 1; i >= 0; i--) {
                var widget = Pages[i].Widget;
                if (widget && widget.gameObject.activeSelf) {
                    CurrentIndex = i;
                    if (i < ChatTabs.Count) {
                        AppViewModel.MainScene.Context.Chat.CurrentTab.Set((ChatTab)ChatTabs[i]);
                    }
                    return;
                }
            }
        }

        [Serializable]
        public class ChatPage {
            public UIWidget Widget;
            public UIWidget Background;
            public UIWidget Constraint;
            public Common.Bindings.ContextListBinding ContextListBinding;

            [HideInInspector]
            public float? Position;
        }
    }
}
