/*
 * Wraps the user's chat settings from game data. The read-only base hands out copies and, through
 * GetIfDirty, reports pending changes once. The subclass's Update replaces the settings, queues
 * ChatChanged and marks them dirty.
 */
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Chat
{
    public abstract class ChatSettingsWrapperReadOnly
    {
        public UserEvent ChatChanged = new UserEvent("ChatSettingsWrapper.ChanChanged");

        protected UserGameData GameData;
        protected bool SettingsDirty;

        protected ChatSettingsWrapperReadOnly(Users.User user)
        {
            GameData = UpdatableUtils.MustBeUpdatable(user.GameData);
        }

        public UserChatSettings Get()
        {
            // Returns a copy, so callers can edit it freely; the result is null when no settings
            // are stored.
            return GameData.UserChatSettings != null ? GameData.UserChatSettings.Clone() : null;
        }

        public UserChatSettings GetIfDirty()
        {
            // Returns the live instance, not a copy, and only once per Update: the flag is cleared
            // here, so later calls return null until the next change.
            if (!SettingsDirty) return null;
            SettingsDirty = false;
            return GameData.UserChatSettings;
        }
    }

    public class ChatSettingsWrapper : ChatSettingsWrapperReadOnly
    {
        public ChatSettingsWrapper(Users.User user) : base(user)
        {
        }

        public void Update(UserChatSettings settings)
        {
            GameData.UserChatSettings = settings;
            ChatChanged.Enqueue();
            SettingsDirty = true;
        }
    }
}
