/*
 * Popup view bound to GlobalMapRaidLocationMenuContext whose only member reports
 * PopupType.GlobalMapRaidLocationMenuPopup as the popup's type.
 */
#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups.GlobalMap;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups.GlobalMap
{
	public class GlobalMapRaidLocationMenuPopup : Popup<GlobalMapRaidLocationMenuContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.GlobalMapRaidLocationMenuPopup; } }
	}
}
