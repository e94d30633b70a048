using UnityEngine;

namespace Assets.Views.Base.Common.UI
{
    /// <summary>
    /// Base of the progress bars that can be set in the inspector as a component.
    /// </summary>
    public abstract class ProgressBarBehaviour : MonoBehaviour, IProgressBar
    {
        public abstract float Value { get; set; }
    }
}
