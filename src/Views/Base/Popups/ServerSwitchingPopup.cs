#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>ServerSwitchingPopup</c>.
	/// </summary>
	public class ServerSwitchingPopup : Popup<ServerSwitchingPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.ServerSwitchingPopup; } }
	}
}
