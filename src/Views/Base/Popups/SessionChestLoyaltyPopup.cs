#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>SessionChestLoyaltyPopup</c>.
	/// </summary>
	public class SessionChestLoyaltyPopup : Popup<SessionChestLoyaltyContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.SessionChestLoyaltyPopup; } }
	}
}
