/*
 * Holds serialized app configuration and pushes it into static switches across the app. Apply is
 * the entry point: it sets the frame rate, the animation limits and the supported languages, then
 * runs each Update method in turn. Fields tagged with ObservableProperty name one of those private
 * methods as EditedCallbackName, which pairs each flag with the method that pushes it.
 */
using Assets.Dependencies.Logging;
using Assets.Dependencies.Social.Viber;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.Base.Common.Bundles;
using Assets.Views.Base.Common.Misc.Attributes;
using UnityEngine;

namespace Assets.Views.Base.Common
{
    [System.Serializable]
    public class AppSettings
    {
        public bool ActivateWizard;
        [ObservableProperty(EditedCallbackName = "UpdateLogger")]
        public bool DisableLogger;
        public LocalizationSettings Localization;
        [ObservableProperty(EditedCallbackName = "UpdateOtherSettings")]
        public bool DisableLoadBundles;
        public ScreenManager Screen;
        [ObservableProperty(EditedCallbackName = "UpdateViberSettings")]
        public bool ViberInstalledInEditor;
        [ObservableProperty(EditedCallbackName = "OnUpdateGeometryPartlyChanged")]
        public bool UpdateGeometryPartly = true;
        [ObservableProperty(EditedCallbackName = "UpdateOtherSettings")]
        public bool UserValidation = true;
        public int FrameRate;
        public int MaxNoRestartPauseSecs = 600;
        public bool EnableFormAnimation = true;
        public int AnimationEnableRamLimit = 768;
        public string Language = "en";
        public ForceLoginConfig ForceLogin = new ForceLoginConfig();

        /// <summary>
        /// True only when a positive RAM limit is set and the device reports less memory in
        /// megabytes; for example, a limit of 768 on a 512 MB device gives true, while a limit of 0
        /// turns the check off.
        /// </summary>
        public bool ForceAnimationDisable
        {
            get
            {
                return AnimationEnableRamLimit > 0 && SystemInfo.systemMemorySize < AnimationEnableRamLimit;
            }
        }

        public void Apply()
        {
            Application.targetFrameRate = 60;
            AppModel.Settings.AnimationBlocked = ForceAnimationDisable;
            FormsController.EnableFormAnimation = EnableFormAnimation;
            
            LanguageHelper.UpdateSupportedLanguages(Localization.SupportedLanguages);

            UpdateOtherSettings();
            UpdateViberSettings();
            OnUpdateGeometryPartlyChanged();
            UpdateLogger();
            UpdateScreenSettings();
        }

        private void UpdateLogger()
        {
            if (DisableLogger)
            {
                LogManager.Disable();
            }
            else
            {
                LogManager.Enable();
            }
        }

        private void OnUpdateGeometryPartlyChanged()
        {
            UIWidget.UseUpdatePartGeometryOptimization = UpdateGeometryPartly;
        }

        /// <summary>
        /// UserValidation is stored as a positive switch while the context reads a disable flag,
        /// hence the negation; both flags share this callback.
        /// </summary>
        private void UpdateOtherSettings()
        {
            UserReadContext.DisableUserValidation = !UserValidation;
            BundleManager.DisableBundlesLoad = DisableLoadBundles;
        }

        private void UpdateViberSettings()
        {
            ViberPlugin.EnableInEditor = ViberInstalledInEditor;
        }

        /// <summary>
        /// Public, unlike the other update methods, so the screen mode can be reapplied on its own.
        /// </summary>
        public void UpdateScreenSettings()
        {
            Screen.SetMode();
        }
    }
}
