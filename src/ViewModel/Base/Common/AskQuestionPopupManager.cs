/*
 * Shows login questions raised as GlobalEventAskQuestion. After Init subscribes, each event is
 * handled on the main thread. It opens a text question popup if TextData is set and an account
 * selection popup if SelectAccountData is set. An event with both opens both popups; one with
 * neither opens nothing.
 */
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay.Login;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Common
{
	internal static class AskQuestionPopupManager
	{
		public static void Init()
		{
			StaticEvent.SubscribeAsyncOnMainThread<GlobalEventAskQuestion>("AskQuestionPopupManager.OnAskQuestion", OnAskQuestion);
		}


		private static void OnAskQuestion(GlobalEventAskQuestion globalEvent)
		{
			AskText(globalEvent);
			AskAccount(globalEvent);
		}

		private static void AskText(GlobalEventAskQuestion globalEvent)
		{
			if (globalEvent.Params.TextData == null)
				return;

			var authState = new AuthQuestionContext.State
			{
				QuestionParams = globalEvent.Params,
				OnOptionSelected = globalEvent.ResultCallback,
			};

			AppViewModel.Popups.Open(PopupType.AuthQuestionPopup, authState);
		}

		private static void AskAccount(GlobalEventAskQuestion globalEvent)
		{
			if (globalEvent.Params.SelectAccountData == null)
				return;

			var authState = new AccountSelectionContext.State
			{
				QuestionParams = globalEvent.Params,
				ClusterId = globalEvent.Params.SelectAccountData.ClusterId,
				OnOptionSelected = (option, b) => globalEvent.ResultCallback(option),
				OnErrorCallback = globalEvent.ErrorCallback,
			};

			AppViewModel.Popups.Open(PopupType.AccountSelectionPopup, authState);
		}
	}
}
