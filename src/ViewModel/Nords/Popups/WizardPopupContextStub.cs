/*
 * Popup context for any reference-type state whose Set does nothing.
 */
using Assets.ViewModel.Base.Common.Contextes;

namespace Assets.ViewModel.Nords.Popups
{
	public class WizardPopupContextStub<TWizardPopupContext> : PopupContext<TWizardPopupContext> where TWizardPopupContext : class
	{
		protected override void Set()
		{
		}
	}
}
