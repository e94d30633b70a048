/*
 * Changes the user's locale on the server, then mirrors the same string into the locally held game
 * server credentials.
 */
namespace Assets.Model.Base.Gameplay.Misc {
    using Base.Common.Analytics;
    using Base.Network.GameServer;

    public class SetUserLocaleCmd : GameCmd<string, Void> {
        private readonly string _locale;

        public SetUserLocaleCmd(string locale) {
            EventCategory = EventCategory.Settings;
            _locale = locale;
            Init("SetUserLocale", locale);
        }

        protected override void OnOk(Void result) {
            // Checked only after the server replied OK, so an empty locale is still sent; this
            // just blocks storing it locally.
            if (string.IsNullOrEmpty(_locale)) {
                throw new System.NullReferenceException("SetUserLocaleCmd: _locale is null or empty.");
            }
            AppModel.Settings.GameServer.Credentials.Locale = _locale;
        }
    }
}
