/*
 * Backs the Help screen. On initialize it completes the open-help quest, decides which community
 * links to show and whether a lost-payment retry is offered. Refresh keeps the support reply
 * counter current. A social link is enabled only when its localized URL is non-empty, and Facebook
 * also needs the Facebook integration to be usable, so a link is switched off through
 * localization. Each click handler reports the visit before opening its link.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Dependencies.Kayako;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base;
using Assets.Model.Base;
using Assets.Dependencies.Utility;

namespace Assets.ViewModel.Base.Forms.Settings
{
	public class HelpContext : RefreshableContext
	{
		public readonly StringProperty LearningVideoYoutubeId = new StringProperty();
		public readonly BoolProperty IsForumEnabled = new BoolProperty();
		public readonly BoolProperty IsFacebookGroupEnabled = new BoolProperty();
		public readonly BoolProperty IsGooglePlusGroupEnabled = new BoolProperty();
		public readonly BoolProperty IsInstagramEnabled = new BoolProperty();
        public readonly BoolProperty IsTwitterEnabled = new BoolProperty();
		
		public readonly BoolProperty HasUnprocessedPayments = new BoolProperty();

		public readonly IntProperty SupportRepliesCount = new IntProperty();

		protected override void Initialize(UserReadContext user)
		{
			// Opening this screen is what completes the client-side help quest.
			QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenHelp);

			// The video id is set only when the video player is available; otherwise the property
			// stays empty.
			if (AppView.Video.IsAvaliable)
			{
				LearningVideoYoutubeId.SetLocalizedValue("forms-settings-help-video_id");
			}
			IsForumEnabled.Set(!string.IsNullOrEmpty(Localizer.Instance.Localize("common-forum-baseUrl")));

			IsFacebookGroupEnabled.Set(AppViewModel.Facebook.CanUse && !string.IsNullOrEmpty(Localizer.Instance.Localize("common-facebook-groupUrl")));
			IsGooglePlusGroupEnabled.Set(!string.IsNullOrEmpty(Localizer.Instance.Localize("common-googlePlus-groupUrl")));
			IsTwitterEnabled.Set(!string.IsNullOrEmpty(Localizer.Instance.Localize("common-twitter-groupUrl")));
			IsInstagramEnabled.Set(!string.IsNullOrEmpty(Localizer.Instance.Localize("common-instagram-groupUrl")));

            HasUnprocessedPayments.Set(AppModel.Payments.HasPayments);
		}

		protected override void Subscribe(UserReadContext user)
		{
			// Refresh runs again whenever the support reply count changes.
			Subscriber.Enable(AppViewModel.KayakoSupport.OnReplyCountChange);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Shows 0 when the support service can't be used, instead of reading its unread count.
			SupportRepliesCount.Set(KayakoSupportManager.CanUse ? AppViewModel.KayakoSupport.UnreadCount : 0);
		}

		public void OnHelp()
		{
			AppViewModel.KayakoSupport.OpenFaqForm();
		}

		public void OnAsk()
		{
			AppViewModel.KayakoSupport.OpenSupportForm();
		}

		public void OnForum()
		{
			AppModel.Advertising.ReportForumShow();

			UnityEngine.Application.OpenURL(Localizer.Instance.Localize("common-forum-baseUrl"));
		}
		public void OnFacebookGroupClick()
		{
			AppModel.Advertising.ReportFacebookGroupShow();
			// Both links are localized keys. TryOpenNativeApp receives the native-app link and the
			// web group link.
			string nativeUrl = Localizer.Instance.Localize("common-facebook-nativeGroupUrl");
			string menuUrl = Localizer.Instance.Localize("common-facebook-groupUrl");
			MobileUtility.TryOpenNativeApp(nativeUrl, menuUrl);
		}

		public void OnInstagramClick()
		{
			AppModel.Advertising.ReportInstagramShow();
			string nativeUrl = Localizer.Instance.Localize("common-instagram-nativeGroupUrl");
			string menuUrl = Localizer.Instance.Localize("common-instagram-groupUrl");
			MobileUtility.TryOpenNativeApp(nativeUrl, menuUrl);
		}

        public void OnTwitterClick()
        {
			AppModel.Advertising.ReportTwitterShow();
            string nativeUrl = Localizer.Instance.Localize("common-twitter-nativeGroupUrl");
            string menuUrl = Localizer.Instance.Localize("common-twitter-groupUrl");
            MobileUtility.TryOpenNativeApp(nativeUrl, menuUrl);
        }

        public void OnPaymentsProcessingClick()
        {
            // If the payments were already handled, the flag is only cleared. Otherwise the UI is
            // blocked with the waiting view while lost payments are processed.
            if (AppModel.Payments.HasPayments == false)
            {
                HasUnprocessedPayments.Set(false);
                return;
            }

            AppViewModel.WaitingView.SetWaitingView(Common.Navigation.UserEditState.Blocked);
            AppModel.Payments.ProcessLost();
        }
	}
}
