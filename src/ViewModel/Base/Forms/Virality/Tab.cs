/*
 * Virality form tabs counting up from zero; the default value is BuildingInfo, not Default.
 */
namespace Assets.ViewModel.Base.Forms.Virality
{
	public enum Tab
	{
		BuildingInfo,
		ViralityInfo,
		InvitedFriends,
		Gifts,
		Default
	}
}
