using UnityEngine;

namespace Assets.Views.Base.Common.Misc
{
    /// <summary>
    /// Passes the IActivatingPreEvent calls on to methods a behaviour can override.
    /// </summary>
    public abstract class ActivatingPreEventBehaviour : MonoBehaviour, IActivatingPreEvent
    {
        public void OnPreEnable()
        {
        }

        public void OnPreDisable()
        {
            OnPreDisabling();
        }

        /// <summary>
        /// Called before OnDisable, while the object is still active.
        /// </summary>
        protected virtual void OnPreDisabling()
        {
        }
    }
}
