#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>ViberInvitationAlertPopup</c>.
	/// </summary>
	public class ViberInvitationAlertPopup : Popup<ViberInvitationAlertPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.ViberInvitationAlertPopup; } }

		/// <inheritdoc />
		public override bool IsModal { get { return true; } }
	}
}
