#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>GlobalMapTeleportPopup</c>.
	/// </summary>
	public class GlobalMapTeleportPopup : Popup<GlobalMapTeleportPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.GlobalMapTeleportPopup; } }
	}
}
