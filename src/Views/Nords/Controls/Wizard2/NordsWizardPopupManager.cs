/*
 * Opens wizard popups from the "Prefabs/_Popups/" prefab path. Open hands OpenSync and the state
 * to AppViewModel.CallOnNextFrame instead of opening at once. OpenSync opens only when Create
 * succeeds and passes CloseCallback.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Nords.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Nords.Controls.Wizard2
{
    public class NordsWizardPopupManager : WizardPopupManager
    {
        protected override string PrefabPath
        {
            get { return "Prefabs/_Popups/"; }
        }

        public void Open(WizardStepUIState state)
        {
            AppViewModel.CallOnNextFrame(OpenSync, state, "WizardPopup.Open");
        }

        public void OpenSync(WizardStepUIState state)
        {
            if (Create())
            {
                CurrentPopupInstance.Popup.Open(state, CloseCallback);
            }
        }
    }
}
