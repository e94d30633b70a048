/*
 * Popup view for an AuthorizationContext, identified as PopupType.AuthorizationPopup, that adjusts
 * its widget's anchoring on start.
 */
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;

namespace Assets.Views.Base.Popups
{
    public class AuthorizationPopup : Common.Popup<AuthorizationContext>
    {
        public override PopupType Type
        {
            get { return PopupType.AuthorizationPopup; }
        }

        /// <summary>
        /// When a UIWidget sits on the same object, its anchors are switched to update every frame
        /// instead of only on start.
        /// </summary>
        public void Start()
        {
            var uiLayer = this.GetComponent<UIWidget>();

            if (uiLayer != null)
            {
                uiLayer.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
            }
        }
    }
}
