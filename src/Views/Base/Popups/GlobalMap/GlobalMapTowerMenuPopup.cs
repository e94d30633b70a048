/*
 * Popup view bound to GlobalMapTowerMenuContext; its only member reports
 * PopupType.GlobalMapTowerMenuPopup as its type.
 */
#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups.GlobalMap;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups.GlobalMap
{
	public class GlobalMapTowerMenuPopup : Popup<GlobalMapTowerMenuContext>
	{
		public override PopupType Type { get { return PopupType.GlobalMapTowerMenuPopup; } }
	}
}
