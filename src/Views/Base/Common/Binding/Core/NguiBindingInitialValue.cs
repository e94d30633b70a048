/*
 * Picks which side supplies a binding's first value; TakeFromModel is the zero default.
 */
namespace Assets.Views.Base.Common.Binding.Core
{
	public enum NguiBindingInitialValue
	{
		TakeFromModel,
		TakeFromView
	}
}
