#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents <c>TeleportInfoPopup</c> class.
	/// </summary>
	public class TeleportInfoPopup : Popup<TeleportInfoPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.TeleportInfoPopup; } }
	}
}
