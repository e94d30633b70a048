#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>PurchaseLevelUpPopup</c>.
	/// </summary>
	public class PurchaseLevelUpPopup : Popup<PurchaseLevelUpPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.PurchaseLevelUpPopup; } }
	}
}
