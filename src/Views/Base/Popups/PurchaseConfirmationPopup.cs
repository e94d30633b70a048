#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>PurchaseConfirmationPopup</c>.
	/// </summary>
	public class PurchaseConfirmationPopup : CloseByTimerPopup<PurchaseConfirmationContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.PurchaseConfirmationPopup; } }

		/// <inheritdoc />
		public override bool IsModal { get { return true; } }
	}
}
