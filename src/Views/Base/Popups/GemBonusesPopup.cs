#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>GemBonusesPopup</c>.
	/// </summary>
	public class GemBonusesPopup : Popup<GemBonusesPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.GemBonusesPopup; } }
	}
}
