/*
 * Two activity bindings that differ only in the object the shared ActivityBaseBinding logic acts
 * on: ActivityBinding uses its own object, and ActivityExternalBinding uses the Target set in the
 * inspector.
 */
using Assets.Views.Base.Common.Binding.Core;
using UnityEngine;

namespace Assets.Views.Base.Common.Binding.UI.Activity
{
    [AddComponentMenu("Braredex/Binding/Activity Binding")]
    public class ActivityBinding : ActivityBaseBinding
    {
        protected override GameObject ActivityTarget
        {
            get
            {
                return gameObject;
            }
        }
    }

    [AddComponentMenu("Braredex/Binding/Activity External Binding")]
    public class ActivityExternalBinding : ActivityBaseBinding
    {
        public GameObject Target;

        protected override GameObject ActivityTarget
        {
            get
            {
                return Target;
            }
        }
    }
}
