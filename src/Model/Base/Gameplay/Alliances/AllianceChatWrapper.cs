/*
 * Gives access to alliance chat rooms and bans held in the alliance's and the user's game data.
 * The read-only base takes the user data at construction and the alliance data later through
 * IAllianceWrapper.InitImpl, and exposes rooms as null until data exists. AllianceChatWrapper
 * edits the alliance rooms in place, creates chat data on demand, and queues OnRoomsChanged after
 * each edit.
 */
using System;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Gameplay.Users.Data;
using AllianceChatRoomDictionary = System.Collections.Generic.Dictionary<int, Assets.Model.Base.Gameplay.Alliances.Data.AllianceChatRoomData>;
using AllianceChatBannedMemberDictionary = System.Collections.Generic.Dictionary<long, Assets.Model.Base.Gameplay.Alliances.Data.AllianceChatBannedMember>;

namespace Assets.Model.Base.Gameplay.Alliances
{
    public abstract class AllianceChatWrapperReadOnly : IAllianceWrapper
    {
        protected AllianceGameData AllianceGameData;
        protected UserGameData UserGameData;

        protected AllianceChatWrapperReadOnly(User user)
        {
            UserGameData = user.GameData.MustBeUpdatable();
        }

        void IAllianceWrapper.InitImpl(Alliance alliance)
        {
            AllianceGameData = alliance.GameData.MustBeUpdatable();
        }

        public bool HasData
        {
            get { return AllianceGameData != null && AllianceGameData.ChatData != null; }
        }

        private bool HasUserData
        {
            get { return UserGameData != null && UserGameData.AllianceData != null; }
        }

        public UserEvent OnRoomsChanged = new UserEvent("AllianceChatWrapper.OnRoomsChanged");

        public AllianceChatRoomDictionary Rooms
        {
            get { return HasData ? AllianceGameData.ChatData.Rooms : null; }
        }

        /// <summary>
        /// A separate room dictionary taken from the user's alliance data, not from the alliance's
        /// own chat data.
        /// </summary>
        public AllianceChatRoomDictionary RoomsFromUser
        {
            get { return HasUserData ? UserGameData.AllianceData.AllianceChatRooms : null; }
        }
    }

    public class AllianceChatWrapper : AllianceChatWrapperReadOnly
    {
        public AllianceChatWrapper(User user) : base(user)
        {
        }

        public void SetRoom(AllianceChatRoomId roomId, AllianceChatRoomData room)
        {
            TryInitialize();

            AllianceChatRoomData roomData;
            // A new room is stored as given; for an existing room only Name and AllowedRanks
            // change, so its banned members survive.
            if (!Rooms.TryGetValue((int) roomId, out roomData))
                Rooms.Add((int) roomId, room);
            else
            {
                roomData.Name = room.Name;
                roomData.AllowedRanks = room.AllowedRanks;
            }
            OnRoomsChanged.Enqueue();
        }

        public void RemoveRoom(AllianceChatRoomId roomId)
        {
            TryInitialize();

            // Removing an absent room is not an error, and OnRoomsChanged is still queued.
            Rooms.Remove((int) roomId);
            OnRoomsChanged.Enqueue();
        }

        public void AddChatBan(long userId, AllianceChatRoomId roomId, TimeSpan bannedTime)
        {
            TryInitialize();

            AllianceChatRoomData room;
            if (!Rooms.TryGetValue((int) roomId, out room))
            {
                // Only the Common room is created on demand; banning in any other missing room
                // throws.
                if (roomId != AllianceChatRoomId.Common)
                    throw new ClientLogicException(
                        "Room must be created."
                        );

                room = new AllianceChatRoomData("Common", null);
                Rooms.Add((int) roomId, room);
            }

            if (room.BannedMembers == null)
                room.BannedMembers = new AllianceChatBannedMemberDictionary();

            AllianceChatBannedMember bannedMember;
            if (!room.BannedMembers.TryGetValue(userId, out bannedMember))
            {
                bannedMember = new AllianceChatBannedMember(userId);
                room.BannedMembers.Add(userId, bannedMember);
            }

            // The ban end is set, not extended: banning for one hour again replaces the old end
            // with the current normalization time plus one hour.
            bannedMember.BannedUntil = UserEditContext.Current.Normalization.Time.Add(bannedTime);
            OnRoomsChanged.Enqueue();
        }

        public void RemoveChatBan(long userId, AllianceChatRoomId roomId)
        {
            TryInitialize();

            AllianceChatRoomData room;
            // A missing room or ban list is a silent no-op with no event, but a user absent from
            // the list still triggers the event.
            if (!Rooms.TryGetValue((int) roomId, out room))
                return;

            if (room.BannedMembers == null)
                return;

            room.BannedMembers.Remove(userId);
            OnRoomsChanged.Enqueue();
        }

        private void TryInitialize()
        {
            // Creates missing containers so Rooms is non-null for the edits; AllianceGameData
            // itself must already be set by InitImpl, or this throws.
            if (AllianceGameData.ChatData == null)
                AllianceGameData.ChatData = new AllianceChatData();

            if (AllianceGameData.ChatData.Rooms == null)
                AllianceGameData.ChatData.Rooms = new AllianceChatRoomDictionary();
        }
    }
}
