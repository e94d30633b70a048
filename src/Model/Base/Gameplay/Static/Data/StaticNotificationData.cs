using System.Collections.Generic;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Misc;
using Json;

namespace Assets.Model.Base.Gameplay.Static.Data
{
    public class StaticNotificationData
    {
        /// <summary>
        /// Notification setting groups keyed by an integer group id.
        /// </summary>
        [JsonAttribute("n")] public Dictionary<int, NotificationSettingsGroupData> NotificationSettings;
    }

    /// <summary>
    /// One settings group: the notification types it covers and its display name.
    /// </summary>
    public class NotificationSettingsGroupData
    {
        [JsonAttribute("n")] public List<int> NotificationTypes;
        [JsonAttribute("g")] public LocalizedText GroupName;

        /// <summary>
        /// The key the group is stored under, set as StaticData lists the groups.
        /// </summary>
        [JsonSkip] public int GroupId;

        public NotificationSettingsGroup Group { get { return (NotificationSettingsGroup)GroupId; } }
    }
}
