/*
 * Popup view typed to LevelUpMissionContext that reports PopupType.LevelUpMissionPopup as its
 * type.
 */
#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	public class LevelUpMissionPopup : Popup<LevelUpMissionContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.LevelUpMissionPopup; } }
	}
}
