#region using

using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Popups;
using Assets.Views.Base.Common;

#endregion

namespace Assets.Views.Base.Popups
{
	/// <summary>
	/// Represents class <c>OpenGemChestPopup</c>.
	/// </summary>
	public class OpenGemChestPopup : Popup<OpenGemChestPopupContext>
	{
		/// <inheritdoc />
		public override PopupType Type { get { return PopupType.OpenGemChestPopup; } }
	}
}
