/*
 * Sends a text message to one chat room through the "ChatSendMessage" game command. When the
 * server replies with a false status, the reply's ban end time and reason are stored for that
 * room.
 */
using System;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Chat
{
    public class ChatSendMessageCmd : GameCmd<ChatSendMessageCmd.Input, ChatSendMessageCmd.Output>
    {
        public const int MaxMessageLength = 1024;

        /// <summary>
        /// Kept because the Output carries no room id, yet OnOk needs one to attach the ban info.
        /// </summary>
        private readonly string _roomId;

        public ChatSendMessageCmd(string message, string roomId)
        {
            _roomId = roomId;
            Init("ChatSendMessage", new Input { Message = message, RoomId = roomId });
        }

        protected override void OnOk(Output output)
        {
            // A null output or a true Status leaves the chat state untouched.
            if (output != null && !output.Status)
            {
                AppModel.Chat.UpdateBanInfo(_roomId, new BanRoomInfo
                {
                    BannedUnil = output.BannedUntil,
                    Reason = output.BanReason
                });
            }
        }

        public class Input
        {
            [Json("r")]
            public string RoomId;
            [Json("m")]
            public string Message;
        }

        public class Output
        {
            /// <summary>
            /// A false value here is what makes OnOk record a ban.
            /// </summary>
            [Json("s")]
            public Boolean Status;
            [Json("b")]
            public DateTime? BannedUntil;
            [Json("r")]
            public String BanReason;
        }
    }
}
