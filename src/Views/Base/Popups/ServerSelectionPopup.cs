#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>ServerSelectionPopup</c>.
	/// </summary>
	public class ServerSelectionPopup : Popup<ServerSelectionPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.ServerSelectionPopup; } }
	}
}
