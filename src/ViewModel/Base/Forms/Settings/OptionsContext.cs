/*
 * Options screen view-model. Set copies game settings, app settings and view state into switch
 * contexts and stores the starting values in private fields. Its first call also fills the
 * language and notification lists and attaches the change handlers. Music and sound toggles go
 * straight to the edited user. Language, HD mode, animation and incognito changes ask for
 * confirmation and then persist the choice and request a restart, or put the switch back on cancel
 * or error. The internal-notification switch and OnSave send notification settings commands.
 * OnDestroy detaches the handlers attached by the first Set.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Users;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Core = Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.AllianceSettings;
using Assets.ViewModel.Base.Popups;
using System;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class OptionsContext : SimpleContext
    {
        public readonly SwitchButtonContext MusicOn = new SwitchButtonContext();
        public readonly SwitchButtonContext SoundOn = new SwitchButtonContext();
        public readonly SwitchButtonContext AnimationOn = new SwitchButtonContext();
        public readonly SwitchButtonContext HdMode = new SwitchButtonContext();
        public readonly SwitchButtonContext IncognitoOn = new SwitchButtonContext();
        public readonly SwitchButtonContext NotificationInternalOn = new SwitchButtonContext();

        public readonly Core.BoolProperty HdModeIsSupported = new Core.BoolProperty();
        public readonly Core.BoolProperty AnimationIsSupported = new Core.BoolProperty();
        public readonly Core.BoolProperty IncognitoIsSupported = new Core.BoolProperty();

        public readonly Core.Collection<LanguageListItemContext> Languages = new Core.Collection<LanguageListItemContext>();
        public readonly Core.Collection<NotificationSettingsItemContext> Notifications = new Core.Collection<NotificationSettingsItemContext>();

        /// <summary>
        /// Values captured by Set. The change handlers compare each switch with its captured value
        /// to decide whether to ask for confirmation, and use it to restore the switch on cancel or
        /// error.
        /// </summary>
        private Language _currentLanguage;
        private bool _currentAnimationEnableState;
        private bool _currentHdState;
        private bool _currentIncognitoState;
        private bool _currentNotificationsState;
        /// <summary>
        /// True until the first Set call. List filling and handler subscription happen once, so
        /// later Set calls only refresh values and the language selection.
        /// </summary>
        private bool _isInit = true;

        public OptionsContext()
        {

        }

        public OptionsContext Set(UserReadContext user)
        {
            _currentLanguage = LanguageHelper.GetLanguage(user.GameSettings.LocaleName);
            _currentAnimationEnableState = AppModel.Settings.AnimationEnabled == SettingState.Enabled;
            _currentHdState = AppViewModel.AppView.IsHdModeEnabled;
            _currentIncognitoState = AppModel.Settings.SocialUser.Data.IncognitoMode;
            // Stored as the inverse of the internal-disabled flag, so true means internal
            // notifications are on.
            _currentNotificationsState = !user.Notifications.IsInternalDisabled();

            // On the first call these values are loaded before any handler below is attached.
            MusicOn.Set(user.GameSettings.MusicEnabled);
            SoundOn.Set(user.GameSettings.SoundsEnabled);

            IncognitoOn.Set(AppModel.Settings.SocialUser.Data.IncognitoMode);
            IncognitoIsSupported.Set(AppModel.Settings.Features.IncognitoModeEnabled);

            NotificationInternalOn.Set(_currentNotificationsState);

            // These helpers run after the captured fields are assigned, because they read
            // _currentAnimationEnableState and _currentHdState.
            RefreshAnimationState();
            RefreshHdModeState();

            if (_isInit)
            {
                // GetLanguages reads _currentLanguage to mark the selected row, so it must already
                // be assigned. Both sources are iterators and are only enumerated here.
                CollectionUtils.Set<LanguageListItemContext, LanguageListItemContext.State>(Languages, GetLanguages());
                CollectionUtils.Set<NotificationSettingsItemContext, NotificationSettingsItemContext.State>(Notifications, GetNotifications(user));
                
                MusicOn.IsOn.OnChange += MusicStateChanged;
                SoundOn.IsOn.OnChange += SoundStateChanged;

                AnimationOn.IsOn.OnChange += AnimationStateChanged;
                HdMode.IsOn.OnChange += HdModeChanged;
                // HdModeChanged also listens to the support flag, so a change in switchability
                // resyncs the HD switch.
                HdModeIsSupported.OnChange += HdModeChanged;

                IncognitoOn.IsOn.OnChange += IncognitoStateChanged;
                NotificationInternalOn.IsOn.OnChange += NotificationsInternalStateChanged;

                _isInit = false;
            }
            else
            {
                // The language rows are built only on the first call, so a later call just
                // re-marks which row matches the newly read language.
                foreach (var notificationSettingsItem in Languages)
                {
                    notificationSettingsItem.ItemSelected.Set(_currentLanguage == notificationSettingsItem.LanguageValue);
                }
            }

            return this;
        }

        private IEnumerable<LanguageListItemContext.State> GetLanguages()
        {
            foreach (Language lang in AppModel.Settings.GetEnabledLanguages())
            {
                yield return new LanguageListItemContext.State
                {
                    Language = lang,
                    OnItemClick = LanguageChanged,
                    Selected = lang == _currentLanguage
                };
            }
        }

        /// <summary>
        /// Indexes static notification groups by GroupId, skipping id -1. Then it yields one row
        /// for each user notification whose state is not NotUsed and whose type appears in some
        /// group's NotificationTypes. Notifications that are in no group are dropped. A repeated
        /// GroupId makes Dictionary.Add throw.
        /// </summary>
        private static IEnumerable<NotificationSettingsItemContext.State> GetNotifications(UserReadContext user)
        {
            var data = new Dictionary<int, NotificationSettingsGroupData>();

            foreach (var settingsGroupData in StaticData.Current.GetNotificationGroupsData())
            {
                if (settingsGroupData.GroupId != -1)
                    data.Add(settingsGroupData.GroupId, settingsGroupData);
            }

            foreach (var notification in user.Notifications)
            {
                if (notification.Value.State != NotificationState.NotUsed)
                {
                    // If several groups list the same type, the first match in the dictionary's
                    // enumeration order wins.
                    var notificationInGroup = data.Values.Where((ngd) => ngd.NotificationTypes.Contains(notification.Value.NotificationType)).FirstOrDefault();
                    if (notificationInGroup != null)
                    {
                        yield return new NotificationSettingsItemContext.State
                        {
                            Group = notificationInGroup.Group,
                            NotifState = notification.Value.State,
                            Notifications = notification.Value.Type.ToString()
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation only when the switch differs from the captured state. OK stores
        /// the new setting and requests a restart. Cancel, or no difference, resyncs the switch
        /// through RefreshHdModeState.
        /// </summary>
        private void HdModeChanged()
        {
            if (_currentHdState != HdMode.IsOn)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popup-options-hdModeRebootConfirmation"),
                    DialogResult.Ok | DialogResult.Cancel,
                    isCancelable: true,
                    callback: result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            AppModel.Settings.HdModeEnabled = HdMode.IsOn ? SettingState.Enabled : SettingState.Disabled;
                            AppViewModel.Login.RequestRestart();
                        }
                        else
                        {
                            RefreshHdModeState();
                        }
                    });
            }
            else
            {
                // Also reached when HdModeIsSupported changes, which resyncs both properties.
                RefreshHdModeState();
            }
        }

        /// <summary>
        /// Detaches every handler attached in the first Set call and clears the language rows'
        /// callbacks, which point back at this context.
        /// </summary>
        protected void OnDestroy()
        {
            MusicOn.IsOn.OnChange -= MusicStateChanged;
            SoundOn.IsOn.OnChange -= SoundStateChanged;
            AnimationOn.IsOn.OnChange -= AnimationStateChanged;
            HdMode.IsOn.OnChange -= HdModeChanged;
            HdModeIsSupported.OnChange -= HdModeChanged;
            IncognitoOn.IsOn.OnChange -= IncognitoStateChanged;
            NotificationInternalOn.IsOn.OnChange -= NotificationsInternalStateChanged;

            foreach (var languageListItemContext in Languages)
            {
                languageListItemContext.OnItemClick = null;
            }
        }

        /// <summary>
        /// Marks the clicked language as selected right away. After OK it blocks the UI and sends
        /// SetUserLocaleCmd. On success it unblocks, saves the device locale and restarts. On error
        /// or cancel it re-marks the captured language.
        /// </summary>
        private void LanguageChanged(Language newLanguage)
        {
            RefreshLanguageState(newLanguage);

            if (_currentLanguage != newLanguage)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popup-options-languageRebootConfirmation"),
                    DialogResult.Ok | DialogResult.Cancel,
                    isCancelable: true,
                    callback: result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            String locale = LanguageHelper.ToLocale(newLanguage);
                            // When ToLocale returns null, no command is sent and the clicked
                            // language stays marked.
                            if (locale != null)
                            {
                                AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
                                var cmd = new SetUserLocaleCmd(locale);
                                cmd
                                .IfOk(_ =>
                                {
                                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                                    // The saved locale is read from the game server credentials
                                    // after the command succeeds.
                                    AppModel.Settings.SaveDeviceLocale(AppModel.Settings.GameServer.Credentials.Locale);
                                    AppViewModel.Login.RequestRestart();
                                })
                                .IfError(_ =>
                                {
                                    RefreshLanguageState(_currentLanguage);
                                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                                })
                                .Execute();
                            }     
                        }
                        else
                        {
                            RefreshLanguageState(_currentLanguage);
                        }
                    });
            }
        }

        /// <summary>
        /// Same confirm, store and restart flow as HD mode, driven by _currentAnimationEnableState.
        /// Cancel, or a switch that already matches, resyncs through RefreshAnimationState.
        /// </summary>
        private void AnimationStateChanged()
        {
            if (_currentAnimationEnableState != AnimationOn.IsOn)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popup-options-animationRebootConfirmation"),
                    DialogResult.Ok | DialogResult.Cancel,
                    isCancelable: true,
                    callback: result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            AppModel.Settings.AnimationEnabled = AnimationOn.IsOn ? SettingState.Enabled : SettingState.Disabled;
                            AppViewModel.Login.RequestRestart();
                        }
                        else
                        {
                            RefreshAnimationState();
                        }
                    });
            }
            else
            {
                RefreshAnimationState();
            }
        }

        /// <summary>
        /// Marks exactly the rows whose LanguageValue equals the given language. Rows for other
        /// languages are cleared.
        /// </summary>
        private void RefreshLanguageState(Language newLanguage)
        {
            foreach (var contextItem in Languages)
            {
                contextItem.ItemSelected.Set(contextItem.LanguageValue == newLanguage);
            }
        }

        /// <summary>
        /// The switch shows on only when the view reports HD enabled and the captured state is
        /// true. For example, an enabled view with _currentHdState false shows off.
        /// </summary>
        private void RefreshHdModeState()
        {
            HdModeIsSupported.Set(AppViewModel.AppView.IsHdModeSwitchable);
            HdMode.Set(AppViewModel.AppView.IsHdModeEnabled && _currentHdState);
        }

        /// <summary>
        /// When animation is blocked, the switch is marked unsupported and forced off whatever the
        /// captured state is.
        /// </summary>
        private void RefreshAnimationState()
        {
            AnimationIsSupported.Set(!AppModel.Settings.AnimationBlocked);
            AnimationOn.Set(!AppModel.Settings.AnimationBlocked && _currentAnimationEnableState);
        }

        /// <summary>
        /// Applied at once inside a using block around the user edit context, with no confirmation
        /// and no restart.
        /// </summary>
        private void SoundStateChanged()
        {
            using (UserEditContext user = AppModel.EditUserOrUseCurrent())
                user.GameSettings.SoundsEnabled = SoundOn.IsOn;
        }
        private void MusicStateChanged()
        {
            using (UserEditContext user = AppModel.EditUserOrUseCurrent())
                user.GameSettings.MusicEnabled = MusicOn.IsOn;
        }

        /// <summary>
        /// SetAllowShowProfileCmd receives the inverse of the switch: incognito on sends false. The
        /// UI is blocked while the command runs. Success restarts the app, while an error, a cancel
        /// or an unchanged value puts the switch back to the captured state.
        /// </summary>
        private void IncognitoStateChanged()
        {
            if (_currentIncognitoState != IncognitoOn.IsOn)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popup-options-incognitoRebootConfirmation"),
                    DialogResult.Ok | DialogResult.Cancel,
                    isCancelable: true,
                    callback: result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);

                            var cmd = new SetAllowShowProfileCmd(!IncognitoOn.IsOn);
                            cmd
                                .IfOk(_ =>
                                {
                                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                                    AppViewModel.Login.RequestRestart();
                                })
                                .IfError(_ =>
                                {
                                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                                    IncognitoOn.Set(_currentIncognitoState);
                                })
                                .Execute();
                        }
                        else
                        {
                            IncognitoOn.Set(_currentIncognitoState);
                        }
                    });
            }
            else
            {
                IncognitoOn.Set(_currentIncognitoState);
            }
        }

        /// <summary>
        /// Uses Yes/No and picks the message from the captured state. It requests no restart. When
        /// the switch already matches the captured state, nothing happens.
        /// </summary>
        private void NotificationsInternalStateChanged()
        {
            if (_currentNotificationsState != NotificationInternalOn.IsOn)
            {
                var message = Localizer.Instance.Localize(_currentNotificationsState
                    ? "popup-options-notificationInternalDisabled-confirmation"
                    : "popup-options-notificationInternalEnabled-confirmation");

                AppViewModel.Dialogs.OpenMessageBox(
                    message,
                    DialogResult.Yes | DialogResult.No,
                    isCancelable: true,
                    callback: result =>
                    {
                        if(result == DialogResult.Yes)
                        {
                            // Sends the AllDisabled id with the state as it was before the change.
                            // Turning notifications off from on sends true, and turning them on
                            // from off sends false.
                            var notifSettings = new Dictionary<int, bool> { { (int)UiNotificationTypeId.AllDisabled, _currentNotificationsState } };
                            var cmd = new SetNotificationSettingsCmd(notifSettings);
                            cmd.IfOk(_ =>
                            {
                                // Flipping the captured state on success makes later changes
                                // compare against the new value.
                                _currentNotificationsState = !_currentNotificationsState;
                            }).IfError(_ =>
                            {
                                NotificationInternalOn.Set(_currentNotificationsState);
                            }).Execute();
                        }
                        else
                        {
                            NotificationInternalOn.Set(_currentNotificationsState);
                        }
                    });
            }
        }

        /// <summary>
        /// Expands each row to every notification type of its group from static data and maps each
        /// type id to the row's state as an int. Rows with no group data or no type list are
        /// skipped. The confirmation box opens only on success.
        /// </summary>
        public void OnSave()
        {
            // For example, a Disabled row whose group lists types 3 and 7 adds keys 3 and 7, both
            // holding Disabled's integer value.
            var notifSettings = new Dictionary<int, int>();

            foreach (var notifieerGroup in Notifications)
            {
                var groupData = StaticData.Current.GetNotificationGroupData(notifieerGroup.Group);
                if(groupData == null || groupData.NotificationTypes == null)
                    continue;
                foreach (var groupValue in groupData.NotificationTypes)
                {
                    // A notification type covered by several rows takes the state of the last such
                    // row.
                    notifSettings[groupValue] = (int)notifieerGroup.NotificationState;
                }
            }

            var saveSettingsCmd = new SetNotificationSettingsCmd(notifSettings);
            saveSettingsCmd.IfOk(cmd =>
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("ui-notification-notificationSettingsSaved"),
                    DialogResult.Ok);
            }).Execute();
        }
    }
}
