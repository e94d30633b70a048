using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>ResourceSpecifiedPurchaseConfirmationPopup</c>.
	/// </summary>
	internal class ResourceSpecifiedPurchaseConfirmationPopup : Popup<ResourceSpecifiedPurchaseConfirmationContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.ResourceSpecifiedPurchaseConfirmationPopup; } }
	}
}
