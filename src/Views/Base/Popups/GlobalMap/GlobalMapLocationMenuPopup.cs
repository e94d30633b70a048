/*
 * Popup view bound to GlobalMapLocationMenuContext; its only member reports
 * PopupType.GlobalMapLocationMenuPopup as its type.
 */
#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups.GlobalMap;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups.GlobalMap
{
	public class GlobalMapLocationMenuPopup : Popup<GlobalMapLocationMenuContext>
	{
		public override PopupType Type { get { return PopupType.GlobalMapLocationMenuPopup; } }
	}
}
