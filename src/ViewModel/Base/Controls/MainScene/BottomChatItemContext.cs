/*
 * Backs one bottom chat preview item bound to a chat tab. It shows that tab's last two room
 * messages and a localized placeholder when there are none. It refreshes when chat data or the
 * user's chat settings change, and a click switches the chat to this tab and opens the chat form.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Base.Gameplay.Chat.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.Chat;
using System.Collections.Generic;

namespace Assets.ViewModel.Base.Controls.MainScene
{
	public class BottomChatItemContext : RefreshableContext, ISettableContext<ChatTab>
	{
		public const int ChatItemsCount = 2;

		public readonly StringProperty Text = new StringProperty();

		public readonly ContextList<ChatFormItemContext> Messages = new ContextList<ChatFormItemContext>();

		public ChatTab Tab { get; private set; }

		public void Set(ChatTab value)
		{
			// Reassigning the same tab does not trigger a refresh.
			if (Tab == value)
				return;

			Tab = value;
			MarkAsDirty();
		}

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(AppModel.Chat.OnChatUpdated);
			Subscriber.Enable(user.ChatSettings.ChatChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			Messages.Set(user, GetMessages(Tab));

			// Text is empty whenever messages are shown, so the view shows either the placeholder
			// or the messages.
			Text.Set(Messages.Count == 0 ? GetTextForEmptyItem() : string.Empty);
		}

		private string GetTextForEmptyItem()
		{
			var key = string.Empty;
			switch (Tab)
			{
				case ChatTab.Alliance:
				case ChatTab.AllianceMain:
				case ChatTab.AllianceTrusted:
					key = "forms-chatForm-emptyAllianceChatMessage";
					break;
				case ChatTab.Global:
					key = "forms-chatForm-emptyGlobalChatMessage";
					break;
				case ChatTab.Regional:
					key = "forms-chatForm-emptyRegionalChatMessage";
					break;
			}
			return Localizer.Instance.Localize(key);
		}

		#region ChatItems

		private static IEnumerable<ChatFormItemContext.State> GetMessages(ChatTab tab)
		{
			var room = AppViewModel.MainScene.Context.Chat.GetRoom(tab);
			var isAlliance = AppViewModel.MainScene.Context.Chat.IsAllianceChatTab(tab);
			if (room == null)
			{
				// A tab without a room yields null instead of an empty sequence.
				return null;
			}
			return EnumerateMessages(room.Messages, isAlliance, room.RoomId);
		}

		private static IEnumerable<ChatFormItemContext.State> EnumerateMessages(List<ChatMessage> list, bool isAlliance, string roomId)
		{
			// Start index keeps only the last ChatItemsCount messages. For example, with 5
			// messages it starts at 3 and yields indices 3 and 4. With 1 message it starts at 0
			// and yields that single message.
			var iterator = System.Math.Max(0, list.Count - ChatItemsCount);
			while (iterator < list.Count)
			{
				yield return new ChatFormItemContext.State
				{
					IsAllianceMessage = isAlliance,
					Message = list[iterator],
					RoomId = roomId,
				};
				iterator++;
			}
		}

		#endregion

		public void OnClick()
		{
			// The tab is selected before the form opens so the chat form starts on it.
			AppViewModel.MainScene.Context.Chat.CurrentTab.Set(Tab);
			AppViewModel.Forms.Open(FormType.ChatForm, null);
		}
	}
}
