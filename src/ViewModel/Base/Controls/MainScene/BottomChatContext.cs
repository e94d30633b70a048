/*
 * Mirrors the chat's active tabs into a list of bottom chat items, rebuilt each time the chat
 * reports that its tabs changed.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;

namespace Assets.ViewModel.Base.Controls.MainScene
{
	public class BottomChatContext : RefreshableContext
	{
		public readonly ContextList<BottomChatItemContext> ChatTabItems = new ContextList<BottomChatItemContext>();

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(AppViewModel.MainScene.Context.Chat.TabsChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			ChatTabItems.Set(AppViewModel.MainScene.Context.Chat.ActiveTabs);
		}
	}
}
