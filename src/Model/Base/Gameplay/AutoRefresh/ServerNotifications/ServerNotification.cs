/*
 * Notification sent by the server and read from JSON with short keys: a notification type, a
 * location id, and the time until which it holds.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.AutoRefresh.ServerNotifications
{
    public class ServerNotification
    {
        [JsonAttribute("t")]
        public UserNotifiationType Type;

        [JsonAttribute("i")]
        public long LocationId;

        [JsonAttribute("d")] 
        public DateTime ValidUntil;
    }
}
