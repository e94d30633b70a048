/*
 * Forces the assigned UIProgressBar to update whenever a watched source reports a change; an
 * unassigned target is skipped.
 */
namespace Assets.Views.Base.Common.BindingListeners
{
    class ProgressResetListener : BaseBindingListener<UIProgressBar>
    {
        protected override void OnChange()
        {
            if (this.TargetObject)
            {
                this.TargetObject.ForceUpdate();
            }
        }
    }
}
