#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>GiftRewardPopup</c>.
	/// </summary>
	public class GiftRewardPopup : Popup<GiftRewardPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.GiftRewardPopup; } }
	}
}
