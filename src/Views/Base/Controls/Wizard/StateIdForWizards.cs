namespace Assets.Views.Base.Controls.Wizard
{
	/// <summary>
	/// Quest state code that WizardManager puts first in a quest's state list; Completed also marks
	/// the state list sent once the user has logged in.
	/// </summary>
	public enum StateIdForWizards
	{
		Opened = 6,
		Closed = 7,
		Completed = 12
	}
}
