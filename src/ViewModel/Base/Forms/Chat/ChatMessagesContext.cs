/*
 * Keeps five per-tab lists of chat message view models in step with the chat model, and flags
 * authors currently banned from alliance rooms. Subscribed events lead to Refresh, which calls
 * FillMessages; it rebuilds only the tabs that are active, taking the newest messages of each
 * tab's room through GetRoomMessages. While the user is in an alliance, normalized updates also
 * reach CheckBans. CheckBans compares the number of bans in force with a cached snapshot and, when
 * the count or the tab has changed, saves a new snapshot and updates each message's banned flag in
 * place. GetRoomMessages and CheckBans both write that snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Chat;
using Assets.Model.Base.Gameplay.Chat.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene;
using AppModel = Assets.Model.Base.AppModel;

namespace Assets.ViewModel.Base.Forms.Chat
{
    public class ChatMessagesContext : RefreshableContext
    {
        /// <summary>
        /// Upper bound on the messages shown per tab; GetRoomMessages keeps only the last this
        /// many, so a room of 120 messages yields messages 70 through 119.
        /// </summary>
        private const int MaxMessagesPerChat = 50;
        /// <summary>
        /// Maps each ChatTab, cast to int, onto its public list so that loops can treat all five
        /// tabs alike; it is filled once in the constructor.
        /// </summary>
        private readonly Dictionary<int, ContextList<ChatFormItemContext>> _messageLists;

        public readonly ContextList<ChatFormItemContext> GlobalChatMessages = new ContextList<ChatFormItemContext>();

        public readonly ContextList<ChatFormItemContext> RegionalChatMessages =
            new ContextList<ChatFormItemContext>();

        public readonly ContextList<ChatFormItemContext> AllianceChatMessages = new ContextList<ChatFormItemContext>();

        public readonly ContextList<ChatFormItemContext> AllianceMainChatMessages = new ContextList<ChatFormItemContext>();

        public readonly ContextList<ChatFormItemContext> AllianceTrustedChatMessages =
            new ContextList<ChatFormItemContext>();

        /// <summary>
        /// Copied into every message state that is built, so assigning it later reaches only the
        /// lists rebuilt afterwards.
        /// </summary>
        public Action<long, string> ClickCallback;

        /// <summary>
        /// Ids of members whose ban was still in force when the snapshot was last saved; CheckBans
        /// compares this list and _savedBanInfoTab against the room to detect a change.
        /// </summary>
        private readonly List<long> _savedBannedInfo = new List<long>();
        private ChatTab _savedBanInfoTab;

        public ChatMessagesContext()
        {
            _messageLists = new Dictionary<int, ContextList<ChatFormItemContext>>
            {
                {(int) ChatTab.Global, GlobalChatMessages},
                {(int) ChatTab.Regional, RegionalChatMessages},
                {(int) ChatTab.Alliance, AllianceChatMessages},
                {(int) ChatTab.AllianceMain, AllianceMainChatMessages},
                {(int) ChatTab.AllianceTrusted, AllianceTrustedChatMessages}
            };
        }

        public void ReadCurrentChatMessages(ChatTab tab)
        {
            if (_messageLists == null)
                return;
            // A tab missing from the map makes the dictionary indexer throw KeyNotFoundException.
            foreach (var contextMessage in _messageLists[(int) tab])
                contextMessage.MarkAsRead();
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(AppModel.Chat.OnChatUpdated);
            Subscriber.Enable(user.Alliance.Chat.OnRoomsChanged);
            // Normalized updates, which lead to RefreshOnNormalized and CheckBans, are subscribed
            // only if the user is in an alliance when Subscribe runs.
            if (user.Alliance.UserInAlliance)
                Subscriber.EnableOnNormalized(user);
            Subscriber.Enable(AppViewModel.MainScene.Context.Chat.RegionChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            FillMessages(user);
        }

        public void FillMessages(UserReadContext user)
        {
            foreach (var messageListPair in _messageLists)
            {
                if (AppViewModel.MainScene.Context.Chat.IsChatTabActive((ChatTab) messageListPair.Key).Value)
                {
                    var roomMessages = GetRoomMessages((ChatTab) messageListPair.Key, user);
                    // When a tab has no room, null comes back and that tab's list keeps its old
                    // items instead of being cleared.
                    if (roomMessages != null)
                        messageListPair.Value.Set(user, roomMessages);
                }
            }
        }

        private IEnumerable<ChatFormItemContext.State> GetRoomMessages(ChatTab tab, UserReadContext user)
        {
            var room = AppViewModel.MainScene.Context.Chat.GetRoom(tab);
            if (room == null)
                return null;
            var isAlliance = AppViewModel.MainScene.Context.Chat.IsAllianceChatTab(tab);

            // The ban snapshot is saved only for an alliance tab that is currently open, so that
            // CheckBans later compares against the same room.
            if (user.Alliance.Chat.Rooms != null && AppViewModel.MainScene.Context.Chat.CurrentTab == tab)
            {
                if (tab == ChatTab.Alliance || tab == ChatTab.AllianceMain || tab == ChatTab.AllianceTrusted)
                {
                    var roomId = ChatContext.AllianceChatTabRoomsIds[(int) tab];
                    AllianceChatRoomData roomData;
                    if (user.Alliance.Chat.Rooms.TryGetValue(roomId, out roomData))
                    {
                        SaveBanInfo(tab, roomData.BannedMembers);
                    }
                }
            }
            // With 30 messages this gives GetRange(0, 30); with 120 it gives GetRange(70, 50).
            var messagesCount = Math.Min(room.Messages.Count, MaxMessagesPerChat);
            // Select is lazy, so the ban lookup and the creation of each State happen when the
            // sequence is enumerated, using the server time at that moment.
            return
                room.Messages.GetRange(room.Messages.Count - messagesCount, messagesCount)
                    .Select(message =>
                    {
                        var isBanned = false;
                        // Only messages with a positive user id are checked, so a message with id
                        // 0 is never marked banned.
                        if (message.UserId > 0)
                        {
                            if ((tab == ChatTab.Alliance || tab == ChatTab.AllianceMain ||
                                 tab == ChatTab.AllianceTrusted) && user.Alliance.Chat.Rooms != null)
                            {
                                var roomId = ChatContext.AllianceChatTabRoomsIds[(int) tab];
                                AllianceChatRoomData roomData;
                                if (user.Alliance.Chat.Rooms.TryGetValue(roomId, out roomData)
                                    && roomData.BannedMembers != null)
                                {
                                    AllianceChatBannedMember banInfo;

                                    // A ban counts only while BannedUntil is later than the
                                    // current server time, so an expired entry still in the
                                    // dictionary leaves the message unbanned.
                                    isBanned = roomData.BannedMembers.TryGetValue(message.UserId, out banInfo)
                                               && banInfo.BannedUntil > AppModel.ServerTime.UtcNow;
                                }
                            }
                        }
                        return new ChatFormItemContext.State
                        {
                            IsAllianceMessage = isAlliance,
                            Message = message,
                            OnClick = ClickCallback,
                            RoomId = room.RoomId,
                            Banned = isBanned
                        };
                    });
        }

        private void SaveBanInfo(ChatTab tab, Dictionary<long, AllianceChatBannedMember> bannedMembers)
        {
            // The tab is recorded even when bannedMembers is null; in that case the snapshot is
            // left empty.
            _savedBanInfoTab = tab;
            _savedBannedInfo.Clear();
            if (bannedMembers != null)
            {
                var banned = bannedMembers.Where(member => AppModel.ServerTime.UtcNow < member.Value.BannedUntil);
                foreach (var bannedPair in banned)
                {
                    _savedBannedInfo.Add(bannedPair.Key);
                }
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            CheckBans(user);
        }

        public void CheckBans(UserReadContext user)
        {
            // Without an alliance the context is marked dirty and resubscribed, which lets
            // Subscribe check the alliance condition again.
            if (!user.Alliance.HasAlliance)
            {
                MarkAsDirtyAndResubscribe();
                return;
            }
            if (user.Alliance.Chat.Rooms == null)
                return;

            var currentTab = AppViewModel.MainScene.Context.Chat.CurrentTab.Value;
            if (currentTab != ChatTab.Alliance && currentTab != ChatTab.AllianceMain
                && currentTab != ChatTab.AllianceTrusted)
                return;
            AllianceChatRoomData roomData;
            if (
                !user.Alliance.Chat.Rooms.TryGetValue(ChatContext.AllianceChatTabRoomsIds[(int) currentTab],
                    out roomData)
            )
                return;
            // Counts only the bans still in force; three entries, one of them expired, give 2.
            var bannedCount = roomData.BannedMembers == null ? 0 : roomData.BannedMembers
                .Count(pair => pair.Value.BannedUntil > AppModel.ServerTime.UtcNow);

            // A change is detected by count and tab alone: a saved snapshot of 2 ids against a
            // current count of 3 triggers the update, while equal counts on the same tab leave the
            // flags as they are.
            if (bannedCount != _savedBannedInfo.Count || _savedBanInfoTab != currentTab)
            {
                SaveBanInfo(currentTab, roomData.BannedMembers);
                // The existing items are updated in place by author id rather than the list being
                // rebuilt.
                foreach (var message in _messageLists[(int) currentTab])
                    message.IsBanned.Set(_savedBannedInfo.Contains(message.AuthorId.Value));
            }
        }
    }
}
