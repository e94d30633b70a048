/*
 * Controller for raid location views. After each map update it may point the raid location wizard
 * at one of them: it waits half a second, finds the view whose note id matches the wizard's raid
 * location, and opens a wizard popup at that view's position relative to the camera, scaled by
 * zoom.
 */
using System.Collections;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Controls.Wizard;
using Assets.Views.Base.Common.Cameras;
using Assets.Views.Base.Controls.MainScene.Map.Controls;
using Assets.Views.Base.Controls.Wizard;
using Assets.Views.Base.Popups;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Raids
{
    public class GlobalMapRaidLocationsController : GlobalMapItemsController<GlobalMapRaidLocationView, GlobalMapRaidLocationContext>
    {
        public void NotifyMapUpdated()
        {
            if (!Assets.ViewModel.Base.Controls.Wizard.WizardManager.Wizards.RaidLocationActive)
                return;

            // The coroutine runs only while the controller is active in the hierarchy.
            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine(ProcessActiveWizard());
            }
        }

        /// <summary>
        /// Returns -1 when there is no raids wizard context.
        /// </summary>
        private long GetId()
        {
            var context = Assets.ViewModel.Base.Controls.Wizard.WizardManager.Wizards.Raids;
            return context == null ? -1 : context.RaidLocationId;
        }

        private IEnumerator ProcessActiveWizard()
        {
            yield return new WaitForSeconds(0.5f);
            var id = GetId();
            var item = FindView(i => i.NoteId == id);

            if (item == null || item.Holder == null)
                yield break;


            // Z is dropped so that only the planar offset from the camera is used. Dividing by
            // Zoom brings the offset into the popup's selection space.
            var deltaPos = item.Holder.transform.position - CurrentCameraZoom.transform.position;
            deltaPos.z = 0;

            WizardPopup.TryOpen(new WizardActiveElementHelper { SelectionPosition = deltaPos / CurrentCameraZoom.Zoom, Scale = 1f });
        }
    }
}
