#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>GooglePlayPopup</c>.
	/// </summary>
	public class GooglePlayPopup : Popup<GooglePlayContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.GooglePlayPopup; } }
		
		/// <inheritdoc />
		public override bool IsModal { get { return true; } }
	}
}
