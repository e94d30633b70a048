/*
 * Enable and disable pair with a readable GentlyDisabled state flag.
 */
namespace Assets.Views.Base.Controls.MainScene.Navigation
{
	public interface IGentlyDisabler
	{
		bool GentlyDisabled { get; }

		void EnableGently();

		void DisableGently();
	}
}
