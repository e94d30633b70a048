#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>LevelUpPopup</c>.
	/// </summary>
	public class LevelUpPopup : Popup<LevelUpContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.LevelUpPopup; } }

		/// <inheritdoc />
		public override bool IsModal { get { return true; } }
	}
}
