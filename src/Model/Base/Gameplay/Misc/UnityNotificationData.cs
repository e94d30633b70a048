/*
 * Stored notification state: last send time per message type and both settings maps; settings use
 * key "m" here but "s" in the save command.
 */
namespace Assets.Model.Base.Gameplay.Misc {
    using System;
    using System.Collections.Generic;
    using Json;

    public class UnityNotificationData {
        [JsonAttribute("s")]
        public Dictionary<int, DateTime> MessagesLastSentDateByTypes;

        [JsonAttribute("m")]
        public Dictionary<int, int> NotificationSettings;

        [JsonAttribute("g")]
        public Dictionary<int, bool> InternalNotificationSettings;
    }
}
