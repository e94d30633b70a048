#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>UseItemConfirmationPopup</c>.
	/// </summary>
	public class UseItemConfirmationPopup : CloseByTimerPopup<UseItemConfirmationContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.UseItemConfirmationPopup; } }
	}
}
