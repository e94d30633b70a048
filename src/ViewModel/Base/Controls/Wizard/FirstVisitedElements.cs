/*
 * UI areas tracked on first visit; values count up from zero in declaration order, so reordering
 * the members changes their numbers.
 */
namespace Assets.ViewModel.Base.Controls.Wizard
{
	public enum FirstVisitedElements
	{
		UnitShop,
		UserInfo,
		BlackMarket,
		BlackMarketHospital,
		ScientificCenter,
		GlobalMap,
		Embassy,
		QuestsForm,
		DailyQuests,
		PVPForm,
		HospitalForm,
		Obelisk,
		BeaconsMap
		
	}
}
