/*
 * Rename popup that resets the name editor on Initialize and closes itself when the bank form
 * opens. It listens to form state changes only while enabled.
 */
using Assets.Model.Base.Gameplay;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.UserInfo;
namespace Assets.ViewModel.Nords.Popups
{
	internal class ChangeNamePopupContext : PopupContextRefreshable
	{
		public readonly ChangeNameContext ChangeName = new ChangeNameContext();

		protected override void Initialize(UserReadContext user)
		{
			ChangeName.Set(false);
		}

		protected override void OnEnabled()
		{
			// Subscribed only while the popup is enabled and removed in OnDisabled, so repeated
			// enable cycles do not stack handlers.
			AppViewModel.Forms.OnFormStateChanged += CheckForm;
		}

		protected override void OnDisabled()
		{
			AppViewModel.Forms.OnFormStateChanged -= CheckForm;
		}

		/// <summary>
		/// Null states are ignored. Only the opening of the bank form closes the popup; other forms
		/// and closing events do not.
		/// </summary>
		private void CheckForm(IFormState formState)
		{
			if (formState == null)
				return;

			if (formState.IsOpened && formState.Type == FormType.BankForm)
				OnClose();
		}

		public void OnClose()
		{
			Close(false);
		}
	}
}
