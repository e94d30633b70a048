using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Chat.Data;

namespace Assets.Model.Base.Gameplay.Chat
{
    /// <summary>
    /// The chat rooms of the signed-in user (the radio room, the regional room of the chosen
    /// language and the rooms of the user's alliance) and the ban details received per room. Room
    /// ids are built here: "radio", "regional_" plus the language number, and "alliance_" plus the
    /// alliance id, with the alliance room number appended for custom rooms. The refresh asks for
    /// the rooms' messages after the last one known and hands the new ones to the rooms.
    /// </summary>
    public class ChatManager
    {
        /// <summary>
        /// Ban details older than this are asked from the server again.
        /// </summary>
        public static readonly TimeSpan BanInfoTimeout = TimeSpan.FromMinutes(5);

        private const string RadioRoomId = "radio";
        private const string RegionalRoomPrefix = "regional_";
        private const string AllianceRoomPrefix = "alliance_";

        private readonly object _lock = new object();
        private readonly Dictionary<string, ChatRoom> _rooms = new Dictionary<string, ChatRoom>();
        private readonly Dictionary<string, BanRoomInfo> _banInfos = new Dictionary<string, BanRoomInfo>();
        private long _sessionId;
        private long _knownMessageId;

        public readonly EventNoExcept OnChatUpdated = new EventNoExcept("ChatManager.OnChatUpdated");
        public readonly EventNoExcept OnUnreadUpdated = new EventNoExcept("ChatManager.OnUnreadUpdated");

        public int UsersPerRadioRoom { get; private set; }
        public int UsersPerRegionalRoom { get; private set; }
        public int MaxMessagesPerRoom { get; private set; }

        /// <summary>
        /// Called at sign-in with the server's room limits; the rooms of a previous session are
        /// dropped and the radio and alliance rooms are opened anew.
        /// </summary>
        public void Init(int usersPerRadioRoom, int usersPerRegionalRoom, int maxMessagesPerRoom)
        {
            lock (_lock)
            {
                UsersPerRadioRoom = usersPerRadioRoom;
                UsersPerRegionalRoom = usersPerRegionalRoom;
                MaxMessagesPerRoom = maxMessagesPerRoom;

                _rooms.Clear();
                _rooms.Add(RadioRoomId, new ChatRoom(RadioRoomId, maxMessagesPerRoom));
                _sessionId = 0;
                _knownMessageId = 0;
            }
            UpdateAllianceRoomIds();
            OnChatUpdated.Enqueue();
        }

        public bool IsRadioRoom(string roomId)
        {
            return roomId == RadioRoomId;
        }

        public string GetRadioRoomId()
        {
            return RadioRoomId;
        }

        public string GetRegionalRoomId(Language language)
        {
            return RegionalRoomPrefix + (int)language;
        }

        /// <summary>
        /// The regional room of the language (a locale) chosen in the chat settings, or of the
        /// device's language when none is chosen.
        /// </summary>
        public string GetRegionalRoomId(UserChatSettings settings)
        {
            var language = settings == null ? Language.None : LanguageHelper.GetLanguage(settings.SelectedRegionalChat);
            return GetRegionalRoomId(language != Language.None ? language : AppModel.GetCurrentLanguage());
        }

        public string GetCustomAllianceRoomId(long allianceId, AllianceChatRoomId roomId)
        {
            return string.Format("{0}{1}_{2}", AllianceRoomPrefix, allianceId, (int)roomId);
        }

        public string GetAllianceRoomId(long allianceId)
        {
            return AllianceRoomPrefix + allianceId;
        }

        /// <summary>
        /// The room of the id, or null when the user has no such room.
        /// </summary>
        public ChatRoom GetRoom(string roomId)
        {
            lock (_lock)
            {
                ChatRoom room;
                return roomId != null && _rooms.TryGetValue(roomId, out room) ? room : null;
            }
        }

        /// <summary>
        /// The chat part of the refresh: the rooms the user has, the regional one of the language
        /// chosen now (a room of another language is dropped), and the last message known.
        /// </summary>
        public ChatRefreshRequest GetRefreshRequest()
        {
            string regionalRoomId;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                regionalRoomId = GetRegionalRoomId(user.ChatSettings.Get());
            }

            var request = new ChatRefreshRequest();
            var changed = false;
            lock (_lock)
            {
                var stale = new List<string>();
                foreach (var roomId in _rooms.Keys)
                {
                    if (roomId.StartsWith(RegionalRoomPrefix, StringComparison.Ordinal) && roomId != regionalRoomId)
                        stale.Add(roomId);
                }
                foreach (var roomId in stale)
                {
                    _rooms.Remove(roomId);
                    changed = true;
                }
                if (!_rooms.ContainsKey(regionalRoomId))
                {
                    _rooms.Add(regionalRoomId, new ChatRoom(regionalRoomId, MaxMessagesPerRoom));
                    changed = true;
                }
                request.SessionId = _sessionId;
                request.KnownMessageId = _knownMessageId;
                request.RoomIds.AddRange(_rooms.Keys);
            }
            if (changed)
            {
                OnChatUpdated.Enqueue();
            }
            return request;
        }

        /// <summary>
        /// Hands each room its new messages: administrative notices as the user's chat settings
        /// show them, marked unread; the others, room clears among them, as they come. Rooms the
        /// user no longer has are skipped. A null reply changes nothing.
        /// </summary>
        public void Update(ChatRefreshResponse response)
        {
            if (response == null)
                return;

            UserChatSettings settings;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                settings = user.ChatSettings.Get();
            }

            var changed = false;
            lock (_lock)
            {
                _sessionId = response.SessionId;
                _knownMessageId = Math.Max(_knownMessageId, response.KnownMessageId);
                if (response.RoomUpdates != null)
                {
                    foreach (var update in response.RoomUpdates)
                    {
                        ChatRoom room;
                        if (update.Messages == null || !_rooms.TryGetValue(update.RoomId, out room))
                            continue;
                        var adminMessages = update.Messages.FindAll(m => m.AdministrativeMessage != null && !m.ClearRoom);
                        room.AddMessages(update.Messages.FindAll(m => !adminMessages.Contains(m)));
                        if (adminMessages.Count > 0)
                            room.AddAdminMessages(adminMessages, settings, true);
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                OnChatUpdated.Enqueue();
            }
        }

        public void RemoveRoom(string roomId)
        {
            bool removed;
            lock (_lock)
            {
                removed = _rooms.Remove(roomId);
            }
            if (removed)
            {
                OnChatUpdated.Enqueue();
            }
        }

        /// <summary>
        /// Brings the alliance rooms in line with the user's alliance: the common room plus one
        /// custom room per room the alliance defines. Rooms of a left alliance are dropped, kept
        /// rooms keep their messages. Safe inside an open user context of this thread.
        /// </summary>
        public void UpdateAllianceRoomIds()
        {
            var roomIds = new List<string>();
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var allianceId = user.Alliance.UserAllianceId;
                if (allianceId.HasValue)
                {
                    roomIds.Add(GetAllianceRoomId(allianceId.Value));
                    var rooms = user.Alliance.Chat.RoomsFromUser;
                    if (rooms != null)
                    {
                        foreach (var roomId in rooms.Keys)
                        {
                            roomIds.Add(GetCustomAllianceRoomId(allianceId.Value, (AllianceChatRoomId)roomId));
                        }
                    }
                }
            }

            var changed = false;
            lock (_lock)
            {
                var stale = new List<string>();
                foreach (var roomId in _rooms.Keys)
                {
                    if (roomId.StartsWith(AllianceRoomPrefix, StringComparison.Ordinal) && !roomIds.Contains(roomId))
                        stale.Add(roomId);
                }
                foreach (var roomId in stale)
                {
                    _rooms.Remove(roomId);
                    changed = true;
                }
                foreach (var roomId in roomIds)
                {
                    if (_rooms.ContainsKey(roomId))
                        continue;
                    _rooms.Add(roomId, new ChatRoom(roomId, MaxMessagesPerRoom));
                    changed = true;
                }
            }
            if (changed)
            {
                OnChatUpdated.Enqueue();
            }
        }

        /// <summary>
        /// Null when no details were received for the room.
        /// </summary>
        public BanRoomInfo GetBanInfo(string roomId)
        {
            lock (_lock)
            {
                BanRoomInfo info;
                return _banInfos.TryGetValue(roomId, out info) ? info : null;
            }
        }

        public void UpdateBanInfo(string roomId, BanRoomInfo info)
        {
            lock (_lock)
            {
                _banInfos[roomId] = info;
            }
            OnChatUpdated.Enqueue();
        }

        /// <summary>
        /// A null map changes nothing.
        /// </summary>
        public void UpdateBanInfos(Dictionary<string, BanRoomInfo> infos)
        {
            if (infos == null)
                return;
            lock (_lock)
            {
                foreach (var pair in infos)
                {
                    _banInfos[pair.Key] = pair.Value;
                }
            }
            OnChatUpdated.Enqueue();
        }

        /// <summary>
        /// Forgets the rooms and ban details of the session.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _rooms.Clear();
                _banInfos.Clear();
                _sessionId = 0;
                _knownMessageId = 0;
            }
        }
    }
}
