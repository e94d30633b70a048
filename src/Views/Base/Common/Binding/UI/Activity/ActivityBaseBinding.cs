using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI.Activity
{
    /// <summary>
    /// Activates or deactivates the object a subclass names as ActivityTarget after the bound value.
    /// </summary>
    public abstract class ActivityBaseBinding : NguiBooleanBinding
    {
        protected abstract GameObject ActivityTarget { get; }

        protected override void ApplyNewValue(bool newValue)
        {
            var target = ActivityTarget;
            if (target != null && target.activeSelf != newValue)
            {
                target.SetActive(newValue);
            }
        }
    }
}
