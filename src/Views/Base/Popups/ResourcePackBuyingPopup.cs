using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>ResourcePackBuyingPopup</c>.
	/// </summary>
	public class ResourcePackBuyingPopup : Popup<PurchaseConfirmationContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.ResourcePackBuyingPopup; } }

		/// <inheritdoc />
		public override bool IsModal { get { return true; } }
	}
}
