using Assets.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.Bindings.UI.Activity
{
    /// <summary>
    /// Activates or deactivates the object a subclass names as ActivityTarget after the bound value.
    /// </summary>
    public abstract class ActivityBaseBinding : BooleanBinding
    {
        protected abstract GameObject ActivityTarget { get; }

        protected override void ApplyNewValue(bool newValue)
        {
            var target = ActivityTarget;
            if (target != null && target.activeSelf != newValue)
                target.SetActive(newValue);
        }
    }
}
