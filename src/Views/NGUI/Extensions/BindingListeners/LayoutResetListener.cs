/*
 * Re-executes the assigned BaseLayout each time a watched source changes, if one is assigned.
 */
using Assets.Views.NGUI.Extensions.Layouts;
using UnityEngine;

namespace Assets.Views.NGUI.Extensions.BindingListeners {
    public class LayoutResetListener : BaseBindingListener<BaseLayout>
    {
        protected override void OnChange()
        {
            if (TargetObject)
                TargetObject.Execute();
        }
    }
}
