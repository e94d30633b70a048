/*
 * Declares an empty class that holds no state and no behavior.
 */
namespace Assets.ViewModel.Base.Controls.Wizard {
    public class WizardUtils {}
}
