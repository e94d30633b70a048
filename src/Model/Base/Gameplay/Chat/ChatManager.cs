using System;
using System.Collections.Generic;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Alliances.Data;

namespace Assets.Model.Base.Gameplay.Chat
{
    /// <summary>
    /// The chat rooms of the signed-in user (the radio room and the rooms of the user's alliance)
    /// and the ban details received per room. Room ids are built here: "radio", "regional_" plus
    /// the language number, and "alliance_" plus the alliance id, with the alliance room number
    /// appended for custom rooms.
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
            }
            UpdateAllianceRoomIds();
            OnChatUpdated.Enqueue();
        }

        public bool IsRadioRoom(string roomId)
        {
            return roomId == RadioRoomId;
        }

        public string GetRegionalRoomId(Language language)
        {
            return RegionalRoomPrefix + (int)language;
        }

        public string GetCustomAllianceRoomId(long allianceId, AllianceChatRoomId roomId)
        {
            return string.Format("{0}{1}_{2}", AllianceRoomPrefix, allianceId, (int)roomId);
        }

        private static string GetAllianceRoomId(long allianceId)
        {
            return AllianceRoomPrefix + allianceId;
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
            }
        }
    }
}
