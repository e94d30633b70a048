/*
 * Calls the loading state context's Init once on Start. On an Escape or Menu key press it cancels
 * whichever alert popup is currently open.
 */
using Assets.Views.Base.Common;
using Assets.ViewModel.Base.Common;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.LoadingScene
{
    public class LoadingStateView : BaseView<LoadingStateContext>
    {
        #region LifeCycle

        protected void Start()
        {
            Context.Init();
        }

        #endregion

        /// <summary>
        /// Handles the keypresses listening in this popup
        /// </summary>
        protected void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu))
            {
                return;
            }

            // OpenedPopupType is null when no popup is open, and the cast back to PopupType
            // happens only after that check.
            var popup = Assets.ViewModel.Base.AppViewModel.Alerts.OpenedPopupType;
            
            if (popup != null)
            {
                Assets.ViewModel.Base.AppViewModel.Alerts.TryCancel((Assets.ViewModel.Base.PopupType) popup);
            }
        }
    }
}
