/*
 * Contract that exposes a parameterless Click action.
 */
namespace Assets.Views.Base.Common.Binding.Commands
{
	public interface IUIClick
	{
		void Click();
	}
}
