#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>SpecialPackConfirmationPopup</c>.
	/// </summary>
	public class SpecialPackConfirmationPopup : Popup<SpecialPackConfirmationContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.SpecialPackConfirmationPopup; } }
	}
}
