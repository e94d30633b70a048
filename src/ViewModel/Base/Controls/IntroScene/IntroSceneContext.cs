/*
 * Runs the first intro screen before login. On enable it reports the screen to advertising, shows
 * the intro story with its sound track, reads the current language and picks which set of login
 * buttons to show. Each login path (new game, Facebook or Viber) ends in ContinueLoading.
 * ContinueLoading hides the language controls, resumes the login flow, shows progress and switches
 * to the next text and track; the social paths record an explicit login first. Choosing a
 * different language saves it as the device locale, re-creates the localizer and requests a login
 * restart. Sound changes reach the view only through OnSoundSet.
 */
using System;
using System.Collections.Generic;

using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;
using Assets.ViewModel.Base.Forms.AllianceSettings;


namespace Assets.ViewModel.Base.Controls.IntroScene
{
    public class IntroSceneContext : SimpleContext
    {
        public readonly BoolProperty ShowProgress = new BoolProperty();

        public readonly BoolProperty ShowLanguageChooser = new BoolProperty();

        public readonly BoolProperty ShowLanguageButton = new BoolProperty();

        public readonly IntProperty StateIndex = new IntProperty();

        public readonly IntProperty Language = new IntProperty();

        public readonly StringProperty IntroText = new StringProperty();

        public readonly Collection<LanguageListItemContext> Languages = new Collection<LanguageListItemContext>();

        /// <summary>
        /// Listeners receive the track name on each SetSound call; with no listener attached, the
        /// call does nothing.
        /// </summary>
        private Action<string> _onSoundSet;

        public event Action<string> OnSoundSet
        {
            add
            {
                _onSoundSet += value;
            }
            remove
            {
                _onSoundSet -= value;
            }
        }

        private Language _currentLanguage;

        protected override void OnEnabled()
        {
            AppModel.Advertising.ReportIntroScreen();
            
            IntroText.SetLocalizedValue("controls-firstIntroPopup-introStory");
            SetSound("sfm_1_introStory_asset");

            SetLocale();
            SetState();
        }

        protected void SetState()
        {
            // Later checks override earlier ones, so a Viber user gets ViberOnly even when
            // Facebook is unusable.
            States state = States.Standart;
            if (!AppViewModel.Facebook.CanUse)
            {
                state = States.DisabledFacebook;
            }

            // ViberOnly needs both the Viber integration to be available and the player to be a
            // Viber user.
            if (AppViewModel.Viber.IsAvailable)
            {
                if (AppModel.Social.Viber.IsViberUser)
                {
                    state = States.ViberOnly;
                }
            }

            StateIndex.Set((int)state);
        }

        protected void SetSound(string track)
        {
            if ( _onSoundSet != null )
            {
                _onSoundSet.Invoke( track );
            }
        }

        protected void SetLocale()
        {
            _currentLanguage = AppModel.GetCurrentLanguage();

            Language.Set((int)_currentLanguage);
            // The language button is hidden when the language's numeric value is 0 and shown
            // otherwise.
            ShowLanguageButton.Set(Language.Value != 0);
        }

        public void OnViberClick()
        {
            AppViewModel.Viber.Login(() =>
            {
                // This runs only when the Viber login invokes the callback; the explicit login is
                // stored before loading resumes.
                AppModel.Auth.ExplicitLogin = Model.Base.Gameplay.Login.ExplicitLogin.Viber();
                ContinueLoading();
            });
        }

        public void OnClose()
        {
            ShowLanguageChooser.Set(false);
        }

        public void OnNewGame()
        {
            ContinueLoading();
        }

        public void OnOpenLoginPopup()
        {
            // Switches to the loading scene first, and opens the authorization popup in its id
            // mode once the switch calls back.
            AppViewModel.SwitchToScene(SceneId.Loading, () => AppViewModel.Popups.Open(PopupType.AuthorizationPopup, new AuthorizationContext.State { BraredexIdMode = true }));
        }

        public void OnFacebookLogin()
        {
            AppViewModel.Facebook.Login(() =>
            {
                AppModel.Auth.ExplicitLogin = Model.Base.Gameplay.Login.ExplicitLogin.Facebook();
                ContinueLoading();
            });
        }

        public void OnLanguageClick()
        {
            LoadLanguages();
            ShowLanguageChooser.Set(true);
        }

        private void LoadLanguages()
        {
            Languages.Set(GetLanguages());
        }

        /// <summary>
        /// Lazily yields one item per enabled language, marking the current one selected and
        /// routing its click to LanguageChanged.
        /// </summary>
        private IEnumerable<LanguageListItemContext.State> GetLanguages()
        {
            IEnumerable<Language> allLanguages = AppModel.Settings.GetEnabledLanguages();
            foreach (Language language in allLanguages)
            {
                yield return new LanguageListItemContext.State
                                 {
                                     Language = language, Selected = language == _currentLanguage, OnItemClick = LanguageChanged
                                 };
            }
        }

        private void LanguageChanged(Language newLanguage)
        {
            // Picking the language already in use does nothing, so no restart is requested.
            if (_currentLanguage == newLanguage)
            {
                return;
            }

            // The choice is persisted as a locale string, then the localizer is re-created and a
            // login restart requested; _currentLanguage is left unchanged.
            string locale = newLanguage.ToLocale();
            AppModel.Settings.SaveDeviceLocale(locale);
            AppViewModel.InitLocalizer();

            AppViewModel.Login.RequestRestart();
        }

        /// <summary>
        /// NewIntroSceneContext overrides this to set the track first and to put the intro story
        /// text back instead of the next text.
        /// </summary>
        protected virtual void ContinueLoading()
        {
            ShowLanguageChooser.Set(false);
            ShowLanguageButton.Set(false);

            AppViewModel.Login.ContinueLogin();
            ShowProgress.Set(true);

            IntroText.SetLocalizedValue("controls-wizardPopup-firstIntroText");
            SetSound("sfm_2_firstIntroText_asset");
        }

        /// <summary>
        /// StateIndex carries one of these values as an int, which the view uses to choose its
        /// button layout.
        /// </summary>
        public enum States
        {
            /// <summary>
            /// Обычный набор кнопок
            /// </summary>
            Standart,
            
            /// <summary>
            /// Фейсбуковые кнопки задизейбленны
            /// </summary>
            DisabledFacebook,
            
            /// <summary>
            /// Пользователь зашел из вайбера - доступна только кнопка вайбера
            /// </summary>
            ViberOnly,
        }
    }
}
