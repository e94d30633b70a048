/*
 * Wizard kinds with implicit values counting up from zero; None is zero and therefore the default,
 * and inserting a member renumbers every later one.
 */
namespace Assets.ViewModel.Base.Controls.Wizard
{
	public enum WizardType
	{
		None,
		Intro,
		GlobalMapOperations,
		Scientific,
		Troops,
		SimpleBuilding,
		Mail,
		ScientificReport,
		Ratings,
		BlackMarket,
		Hospital,
		PersonalSettings,
		JoinAlliance,
		Help,
		FAQ,
		Bunker,
		Obelisk,
		RaidLocation,
		SendResourcesUnit,
		ResourceClicker,
		DailyQuests,
		DefaultWizard,
		BuyDrawing,
		PVP,
		GlobalMission,
		VIP,
		Reinforcements,
		MapNavigation
	}
}
