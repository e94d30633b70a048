/*
 * Ban details for one chat room as received from the server. AddedTime is stamped with server time
 * at construction and kept out of JSON.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Chat
{
    public class BanRoomInfo
    {
        [JsonAttribute("r")]
        public string Reason;

        [JsonAttribute("u")]
        public DateTime? BannedUnil;

        [JsonSkip]
        public DateTime AddedTime;

        public BanRoomInfo()
        {
            AddedTime = AppModel.ServerTime.UtcNow;
        }
    }
}
