using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Chat;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Chat
{
    /// <summary>
    /// Chat form: the message lists of the chat tabs, the tab shown and the message to send.
    /// </summary>
    public class ChatContext : FormContext
    {
        /// <summary>
        /// Alliance chat room id of each tab, indexed by the tab value; tabs that are not alliance
        /// tabs hold the common room.
        /// </summary>
        public static readonly int[] AllianceChatTabRoomsIds =
        {
            (int) AllianceChatRoomId.Common,
            (int) AllianceChatRoomId.Common,
            (int) AllianceChatRoomId.Common,
            (int) AllianceChatRoomId.Main,
            (int) AllianceChatRoomId.Trusted
        };

        public readonly ChatMessagesContext Messages = new ChatMessagesContext();
        public readonly StringProperty MessageToSend = new StringProperty();

        public ChatContext()
        {
            Messages.ClickCallback = OpenUser;
        }

        private MainSceneChatContext Chat
        {
            get { return AppViewModel.MainScene.Context.Chat; }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(Chat.TabsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            Messages.ReadCurrentChatMessages(Chat.CurrentTab.Value);
        }

        public void SelectTab(int tab)
        {
            Chat.CurrentTab.Set((ChatTab) tab);
            MarkAsDirty();
        }

        /// <summary>
        /// Sends the typed text to the room of the tab shown; a tab without a room sends nothing.
        /// </summary>
        public void OnSendClick()
        {
            var text = MessageToSend.Value == null ? string.Empty : MessageToSend.Value.Trim();
            var room = Chat.GetRoom(Chat.CurrentTab.Value);
            if (text.Length == 0 || room == null)
                return;

            new ChatSendMessageCmd(text, room.RoomId)
                .IfOk(c => MessageToSend.Set(string.Empty))
                .Execute();
        }

        private void OpenUser(long userId, string roomId)
        {
            AppViewModel.Popups.Open(PopupType.ChatUserPopup, new ChatUserContext.State { UserId = userId, AllianceChatRoomId = GetAllianceChatRoomId(roomId) });
        }

        /// <summary>
        /// The alliance room of the alliance tab whose chat room is the one given, or null for a room
        /// that is no alliance tab's (the radio and regional rooms).
        /// </summary>
        private AllianceChatRoomId? GetAllianceChatRoomId(string roomId)
        {
            foreach (var tab in Chat.ActiveTabs)
            {
                var room = Chat.IsAllianceChatTab(tab) ? Chat.GetRoom(tab) : null;
                if (room != null && room.RoomId == roomId)
                    return (AllianceChatRoomId) AllianceChatTabRoomsIds[(int) tab];
            }
            return null;
        }
    }
}
