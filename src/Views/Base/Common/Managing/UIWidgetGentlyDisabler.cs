/*
 * Hides an NGUI widget by setting its alpha to 0 while the object stays active. GentlyDisabled
 * records which state was last set, and the widget is looked up once and cached. Enabling restores
 * alpha to 1 and then refreshes every child UIPanel so they redraw; disabling refreshes nothing.
 */
using Assets.Views.NGUI.Controls.MainScene.Navigation;

namespace Assets.Views.Base.Common.Managing
{
    using UnityEngine;
    [RequireComponent(typeof(UIWidget))]
    public class UIWidgetGentlyDisabler : MonoBehaviour, IGentlyDisabler
    {
        private UIWidget _rect;
        private UIWidget Rect { get { return _rect ?? (_rect = GetComponent<UIWidget>()); } }

        public void EnableGently()
        {
            GentlyDisabled = false;
            Rect.alpha = 1;
            foreach (var panel in GetComponentsInChildren<UIPanel>())
                panel.Refresh();
        }

        public void DisableGently()
        {
            GentlyDisabled = true;
            Rect.alpha = 0;
        }

        public bool GentlyDisabled { get; private set; }
    }
}
