#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>UnlockDailyQuestsPopup</c>.
	/// </summary>
	internal class UnlockDailyQuestsPopup : Popup<UnlockDailyQuestsContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.UnlockDailyQuestsPopup; } }
	}
}
