/*
 * Binding flow directions with explicit values; TwoWay is zero and so the default.
 */
namespace Assets.Views.Base.Common.Binding.Core
{
	public enum NguiBindingDirection
	{
		TwoWay = 0,
		ModelToViewOnly = 1,
		ViewToModelOnly = 2
	}
}
