/*
 * Nords wizard popup manager whose PrefabPath is Prefabs/_Popups/.
 */
using Assets.Views.Base.Controls.Wizard;

namespace Assets.Views.Nords.Controls.Wizard
{
	public class NordsWizardPopupManager : WizardPopupManager
	{
		protected override string PrefabPath
		{
			get { return "Prefabs/_Popups/"; }
		}
	}
}
