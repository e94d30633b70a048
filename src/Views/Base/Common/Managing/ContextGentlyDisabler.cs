/*
 * Hides and shows a target view by disabling or enabling its context when asked to do so gently.
 */
using Assets.Views.Base.Common;
using UnityEngine;
using Assets.Views.NGUI.Controls.MainScene.Navigation;


namespace Assets.Views.Base.Common.Managing
{
    public class ContextGentlyDisabler : MonoBehaviour, IGentlyDisabler
    {
        #region Complience with IGentlyDisabler

        public bool GentlyDisabled { get; private set; }

        public BaseView TargetView;

        public void EnableGently()
        {
            // Acts only on a real change of state. Because the flag starts false, an EnableGently
            // call before any DisableGently does nothing. The flag still flips when TargetView is
            // missing.
            if (GentlyDisabled)
            {
                GentlyDisabled = false;
                if (TargetView)
                    TargetView.Context.Enable();
            }
        }

        public void DisableGently()
        {
            if (!GentlyDisabled)
            {
                GentlyDisabled = true;
                if (TargetView)
                    TargetView.Context.Disable();
            }
        }

        #endregion Complience with IGentlyDisabler
    }
}
