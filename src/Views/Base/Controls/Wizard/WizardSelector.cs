/*
 * Component type with no fields or methods of its own.
 */
using Assets.ViewModel.Base;

namespace Assets.Views.Base.Controls.Wizard
{
	public class WizardSelector : UnityEngine.MonoBehaviour
	{ }
}
