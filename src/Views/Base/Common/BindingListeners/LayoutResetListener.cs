/*
 * Runs the assigned layout's Execute whenever a watched source reports a change; an unassigned
 * target is skipped.
 */
using Assets.Views.Base.Common.Layouts;

namespace Assets.Views.Base.Common.BindingListeners
{
    public class LayoutResetListener : BaseBindingListener<BaseLayout>
	{
		protected override void OnChange()
		{
		    if (TargetObject)
			{
				TargetObject.Execute();
			}
		}
	}
}
