/*
 * Applies a layer-wide on or off state by calling EnableGently or DisableGently on each
 * IGentlyDisabler found under this object, then records the state in Active.
 */
using UnityEngine;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.Views.NGUI.Controls.MainScene.Navigation;


namespace Assets.Views.Base.Common.Managing
{
    public class LayerGentlyDisabler : MonoBehaviour, ILayerStateHandler
    {
        public int MaxSearchDepth = -1;

        #region Complience with ILayerStateHandler

        public bool Active { get; private set; }

        public LayerGentlyDisabler()
        {
            // Active starts true before any state has been applied.
            Active = true;
        }

        public void ApplyLayerState(bool state)
        {
            if (!gameObject)
                return;
            
            // The search includes inactive children and this object's own components.
            var dislablers = transform.GetComponentsInChildren(typeof(IGentlyDisabler), true);

            foreach (var obj in dislablers)
            {
                var disabler = obj as IGentlyDisabler;

                // Destroyed Unity components are skipped by the Equals(null) check.
                if(disabler == null || disabler.Equals(null))
                    continue;

                if (state)
                    disabler.EnableGently();
                else
                    disabler.DisableGently();
            }

            Active = state;
        }

        #endregion Complience with ILayerStateHandler
    }
}
