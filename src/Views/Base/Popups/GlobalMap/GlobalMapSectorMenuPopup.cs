/*
 * Popup view bound to GlobalMapSectorMenuContext; its only member reports
 * PopupType.GlobalMapSectorMenuPopup as its type.
 */
#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups.GlobalMap;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups.GlobalMap
{
	public class GlobalMapSectorMenuPopup : Popup<GlobalMapSectorMenuContext>
	{
		public override PopupType Type { get { return PopupType.GlobalMapSectorMenuPopup; } }
	}
}
