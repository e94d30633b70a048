#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Forms.VipStatus;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>VipLevelUpPopup</c>.
	/// </summary>
	public class VipLevelUpPopup : Popup<VipLevelUpContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.VipLevelUpPopup; } }

		/// <inheritdoc />
		public override bool IsModal { get { return true; } }
	}
}
