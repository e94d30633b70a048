/*
 * Links a bottom-chat tab item to its MultiSwipeMoveController. When the chat's current tab equals
 * this item's tab, the controller is told to show the element whose index is parsed from this
 * widget's name. This check runs at Start, on each enable after Start, and on every CurrentTab
 * change. The handler is removed on destroy if the main scene context still exists.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls.MainScene;
using UnityEngine;
using Assets.Views.Base.Common.Bindings.Core;

namespace Assets.Views.NGUI.Extensions.Swipe {
    [RequireComponent(typeof(UIWidget))]
    public class MiniChatSwipeItem : SwipeDragHandler {
        private ChatTab _currentTab;
        private UIWidget _currentWidget;
        private MultiSwipeMoveController _controller;

        protected override void Start() {
            base.Start();
            AppViewModel.MainScene.Context.Chat.CurrentTab.OnChange += RefreshCurrentChatTab;

            _currentWidget = GetComponent<UIWidget>();
            _controller = GetComponentInParent<MultiSwipeMoveController>();
            if (_controller == null) {
                throw new System.Exception("MultiSwipeMoveController not found");
            }
            // The DataContext must hold a BottomChatItemContext; any other context throws.
            var itemContext = GetComponent<DataContext>().Context as BottomChatItemContext;
            if (itemContext != null) {
                _currentTab = itemContext.Tab;
            }
            else {                
                throw new System.Exception("Context not found");
            }
            this.RefreshCurrentChatTab();
        }
        
        protected void OnEnable() {
            // OnEnable runs before the first Start, while these fields are still null, so the
            // first refresh waits for Start.
            if (_controller == null || _currentWidget == null) return;
            RefreshCurrentChatTab();
        }

        protected void OnDestroy() {
            var mainContext = AppViewModel.MainScene.TryGetContext();
            if (mainContext != null) {
                mainContext.Chat.CurrentTab.OnChange -= RefreshCurrentChatTab;
            }
        }

        private void RefreshCurrentChatTab() {
            // Items for other tabs ignore the change.
            if (_currentTab != (ChatTab) AppViewModel.MainScene.Context.Chat.CurrentTab) return;
            int id;
            // The widget name must be an integer index, for example 2 selects the third item; any
            // other name is ignored.
            if (int.TryParse(_currentWidget.name, out id)) {
                _controller.SetActiveElement(id);
            }
        }
    }
}
