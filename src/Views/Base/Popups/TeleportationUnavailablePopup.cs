#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents <c>TeleportationUnavailablePopup</c> class.
	/// </summary>
	public class TeleportationUnavailablePopup : Popup<TeleportationUnavailablePopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.TeleportationUnavailablePopup; } }
	}
}
