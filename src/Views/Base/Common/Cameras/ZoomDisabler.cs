/*
 * Switches a CameraZoom component off while a chosen condition holds: either the wizard's intro
 * steps are running or the map position input is shown. Nothing is evaluated until the wizard
 * reports that it is initialised, which is tracked by _canSubscribe. The wizard case re-evaluates
 * on each wizard refresh, but only while this component is enabled. The map case listens to the
 * input flag from Awake until OnDestroy, so it keeps tracking even while disabled.
 */
namespace Assets.Views.Base.Common.Cameras
{
    using Assets.ViewModel.Base;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Controls.Wizard;

    using UnityEngine;

    public class ZoomDisabler : MonoBehaviour
    {
        public enum DisableCases
        {
            None,
            WizardIntroStep,
            MapPosInputShown
        }

        public CameraZoom ZoomScript;

        public DisableCases DisableCase;

        /// <summary>
        /// Set once the wizard is initialised. It gates both subscribing and every evaluation,
        /// including the map case.
        /// </summary>
        private bool _canSubscribe;

        protected void Awake()
        {
            if (!AppViewModel.Wizard.Initialized)
            {
                AppViewModel.Wizard.OnInitialized += this.OnWizardInitialized;
            }
            else
            {
                this._canSubscribe = true;
            }

            if (this.DisableCase == DisableCases.MapPosInputShown)
            {
                AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange +=
                    this.OnMapPosInputChange;
            }
        }

        protected void OnDestroy()
        {
            AppViewModel.Wizard.OnInitialized -= this.OnWizardInitialized;

            // The map context is only touched when the main scene is initialised.
            if (this.DisableCase == DisableCases.MapPosInputShown && AppViewModel.MainScene.IsInitialized)
            {
                AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput.OnChange -=
                    this.OnMapPosInputChange;
            }
        }

        protected void OnEnable()
        {
            this.Subscribe();
            this.CheckDisableCase();
        }

        protected void OnDisable()
        {
            this.Unsubscribe();
        }

        private void OnWizardInitialized()
        {
            this._canSubscribe = true;
            this.Subscribe();
            this.CheckDisableCase();
        }

        private void CheckDisableCase()
        {
            if (!this._canSubscribe)
            {
                return;
            }

            if (this.DisableCase == DisableCases.None)
            {
                return;
            }

            if (this.ZoomScript == null)
            {
                return;
            }

            var disable = true;

            switch (this.DisableCase)
            {
                case DisableCases.WizardIntroStep:
                    disable = this.GetWizardIntroStepDisables();
                    break;
                case DisableCases.MapPosInputShown:
                    disable = (bool)(ReadProperty<bool>)AppViewModel.MainScene.Context.GlobalMap.MapPosInputContext.IsShowMapPosInput;
                    break;
            }

            // Only reached for a real case with a ZoomScript. With DisableCase None, or no
            // ZoomScript, the zoom's enabled state is left as it is.
            this.ZoomScript.enabled = !disable;
        }

        private void Subscribe()
        {
            if (!this._canSubscribe)
            {
                return;
            }

            if (this.DisableCase == DisableCases.WizardIntroStep)
            {
                AppViewModel.Wizard.OnRefresh += this.CheckDisableCase;
            }
        }

        private void Unsubscribe()
        {
            // Removing a handler that was never added has no effect, so this runs whatever the
            // case or _canSubscribe is.
            AppViewModel.Wizard.OnRefresh -= this.CheckDisableCase;
        }

        private bool GetWizardIntroStepDisables()
        {
            if (!WizardManager.Wizards.IsActive)
            {
                return false;
            }

            // Zoom is blocked only while a wizard is active, it is in its intro, and the current
            // step is not Outro.
            return WizardManager.Wizards.IntroActive &&
                   WizardManager.Wizards.Current.Step != WizardStep.Outro;
        }

        private void OnMapPosInputChange()
        {
            this.CheckDisableCase();
        }
    }
}
