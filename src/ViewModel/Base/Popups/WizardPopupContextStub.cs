using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Base.Popups
{
	/// <summary>
	/// Popup context whose Set is empty, so the given state is not copied into any field.
	/// </summary>
	public class WizardPopupContextStub<TWizardPopupContext> : PopupContext<TWizardPopupContext> where TWizardPopupContext : class
	{
		protected override void Set()
		{
		}
	}
}
