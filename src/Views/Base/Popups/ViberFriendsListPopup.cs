#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>ViberFriendsListPopup</c>.
	/// </summary>
	public class ViberFriendsListPopup : Popup<ViberFriendsListPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.ViberFriendsPopup; } }
	}
}
