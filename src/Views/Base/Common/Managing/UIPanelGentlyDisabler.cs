/*
 * Hides an NGUI panel by setting its alpha to 0 instead of deactivating it, and restores it by
 * setting alpha back to 1. GentlyDisabled records which state was last set. The panel component is
 * looked up on first use and cached.
 */
using Assets.Views.NGUI.Controls.MainScene.Navigation;

namespace Assets.Views.Base.Common.Managing
{
    using UnityEngine;
    [RequireComponent(typeof(UIPanel))]
    public class UIPanelGentlyDisabler : MonoBehaviour, IGentlyDisabler
    {
        private UIPanel _panel;
        private UIPanel Panel { get { return _panel ?? (_panel = GetComponent<UIPanel>()); } }

        public void EnableGently()
        {
            GentlyDisabled = false;
            Panel.alpha = 1;
        }

        public void DisableGently()
        {
            GentlyDisabled = true;
            Panel.alpha = 0;
        }

        public bool GentlyDisabled { get; private set; }
    }
}
