/*
 * Two fill orders for layout controls; Natural is zero and so the default.
 */
namespace Assets.Views.Base.Common.Layouts.Virtual.LayoutEngines
{
	public enum ControlsFillType
	{
		Natural,
		Reverse
	}
}
