#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents <c>TeleportActionPopup</c> class.
	/// </summary>
	public class TeleportActionPopup : Popup<TeleportActionPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.TeleportActionPopup; } }
	}
}
