/*
 * Sends notification settings to the game server through the
 * "UnityNotificationManager.SaveSettings" call and, once the server answers OK, copies them into
 * the user's notification model. Each constructor fills just one of the two dictionaries in Input,
 * so the other stays null and OnOk passes that null along to its save call.
 */
namespace Assets.Model.Base.Gameplay.Misc {
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Base.Common.Analytics;
    using Base.Network.GameServer;
    using Json;

    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public class SetNotificationSettingsCmd : GameCmdNoResult<SetNotificationSettingsCmd.Input> {
        private readonly Input _input;
        public SetNotificationSettingsCmd(Dictionary<int, int> settings) {
            EventCategory = EventCategory.Settings;
            _input = new Input {
                Settings = settings,
            };
            Init("UnityNotificationManager.SaveSettings", _input);
        }
        public SetNotificationSettingsCmd(Dictionary<int, bool> internalSettings) {
            EventCategory = EventCategory.Settings;
            _input = new Input {
                InternalSettings = internalSettings,
            };
            Init("UnityNotificationManager.SaveSettings", _input);
        }

        /// <summary>
        /// Both saves happen inside a single EditUser scope, which the using block closes after the
        /// second save.
        /// </summary>
        protected override void OnOk() {
            using (var cx = AppModel.EditUser()) {
                cx.Notifications.SaveSettings(_input.Settings);
                cx.Notifications.SaveInternalSettings(_input.InternalSettings);
            }
        }

        public class Input {
            [JsonAttribute("s")]
            public Dictionary<int, int> Settings;

            [JsonAttribute("g")]
            public Dictionary<int, bool> InternalSettings;
        }
    }
}
