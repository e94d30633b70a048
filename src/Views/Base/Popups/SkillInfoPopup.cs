/*
 * Internal popup view bound to SkillInfoPopupContext; its only member reports
 * PopupType.SkillInfoPopup as the popup's type.
 */
#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>SkillInfoPopup</c>.
	/// </summary>
	internal class SkillInfoPopup : Popup<SkillInfoPopupContext>
	{
		public override PopupType Type
		{
			get { return PopupType.SkillInfoPopup; }
		}
	}
}
