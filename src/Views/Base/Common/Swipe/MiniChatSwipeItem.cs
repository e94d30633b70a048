/*
 * Selects this chat item in the parent MultiSwipeMoveController whenever the item belongs to the
 * chat's current tab. The element index is the GameObject's name parsed as an integer. Start
 * subscribes to current tab changes, finds the controller and reads the item's tab from its
 * BottomChatItemContext, and OnDestroy removes the subscription.
 */
using System;
using Assets.Dependencies.NGUI.Scripts.UI;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.Views.Base.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Swipe
{
    [RequireComponent(typeof(UIWidget))]
    public class MiniChatSwipeItem : SwipeDragHandler
    {
        private ChatTab _currentTab;
        private UIWidget _currentWidget;
        private MultiSwipeMoveController _controller;

        protected override void Start()
        {
            base.Start();
            AppViewModel.MainScene.Context.Chat.CurrentTab.OnChange += RefreshCurrentChatTab;
            _currentWidget = GetComponent<UIWidget>();
            _controller = GetComponentInParent<MultiSwipeMoveController>();
            
            if (_controller == null)
            {
                throw new Exception("MultiSwipeMoveController not found");
            }

            var itemContext = GetComponent<NguiDataContext>().Context as BottomChatItemContext;
            if (itemContext != null)
            {
                _currentTab = itemContext.Tab;
            }
            else
            {
                throw new Exception("Context not found");
            }

            RefreshCurrentChatTab();
        }

        protected void OnEnable()
        {
            // OnEnable runs before Start on first activation, when these fields are still unset;
            // later enables refresh the selection.
            if (_controller == null || _currentWidget == null)
            {
                return;
            }

            RefreshCurrentChatTab();
        }

        protected void OnDestroy()
        {
            // TryGetContext is used here, and no unsubscribe happens when it returns null.
            var context = AppViewModel.MainScene.TryGetContext();

            if (context != null)
            {
                context.Chat.CurrentTab.OnChange -= RefreshCurrentChatTab;
            }
        }

        private void RefreshCurrentChatTab()
        {
            if (_currentTab != (ChatTab)AppViewModel.MainScene.Context.Chat.CurrentTab)
            {
                return;
            }

            int intName;
            // A widget named "3" selects element 3; a name that isn't an integer leaves the
            // selection unchanged.
            if (int.TryParse(_currentWidget.name, out intName))
            {
                _controller.SetActiveElement(intName);
            }
        }    
    }    
}
