using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Controls.MainScene
{
	/// <summary>
	/// Context of the main scene navigation bar. The bar's widgets bind through their own
	/// contexts, so this one only switches its children on and off.
	/// </summary>
	public class MainNavigationContext : SimpleContext
	{
	}
}
