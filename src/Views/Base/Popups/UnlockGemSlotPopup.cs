#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>UnlockGemSlotPopup</c>.
	/// </summary>
	public class UnlockGemSlotPopup : Popup<UnlockGemSlotPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.UnlockGemSlotPopup; } }
	}
}
