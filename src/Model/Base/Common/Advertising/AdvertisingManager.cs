/*
 * Sends tracking events to Google Analytics, AdWords, HasOffers and Adjust, and passes the user
 * id, level and breadcrumbs to crash-report and support libraries. Most Report/TryReport methods
 * choose an event name and a set of services, then call TrackEvent. TrackEvent records every event
 * under a prefixed key in the local settings, so "only first" events fire once per install. The
 * date-based events (day 1 and day 7 retention, and return after 14 days offline) keep the first
 * and last launch times in the same settings as DateTime binary longs. Several reports go through
 * AppModel.MainThread.DispatchOrEnqueue, so their tracking happens inside the queued callback.
 */
using System;
using System.Reflection;

using Assets.Dependencies.Advertising.AdWords;
using Assets.Dependencies.Advertising.Crittercism;
using Assets.Dependencies.Advertising.Adjust;
using Assets.Dependencies.Advertising.GoogleAnalyticsV3;
using Assets.Dependencies.Advertising.MAT;
using Assets.Dependencies.Kayako;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Build;
using Assets.ViewModel.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using ChartboostSDK;

namespace Assets.Model.Base.Common.Advertising {
	public class AdvertisingManager {
		/// <summary>
		/// Each service is a separate bit, so callers combine services with |. TrackEvent tests
		/// each bit on its own, and All (value 15) is its default.
		/// </summary>
		[Flags]
		private enum TrackingServices {
			GoogleAnalytics = 1,
			AdWords = 2,
			HasOffers = 4,
			Adjust = 8,

			All = GoogleAnalytics | AdWords | HasOffers | Adjust,
		}

		#region tracked events

		/// <summary>
		/// Each event string is both the name sent to the services and, after EventKeyPrefix, the
		/// local settings key that marks it as sent. GetTokenForEvent switches on these same
		/// constants, so renaming one changes both its stored key and its Adjust mapping.
		/// </summary>
		private const string BecomeDepositor = "become_depositor";

		private const string GameLaunch = "gamelaunches_count";
		private const string ReachesFifthLevel = "reachesfifthlevel_count";
        private const string ReachesTenthLevel = "reaches10level_count";

		private const string DayOneRetention = "day_1_retention";
		private const string DaySevenRetention = "day_7_retention";

		private const string CompleteTutorial = "complete_tutorial";

        private const string ReturnAfterTwoWeekOffline = "return_afterTwoWeekOffline";

		private const string WelcomeScreen = "welcome_screen";
        private const string JoinOrCreateAlliance = "joinorcreatealliance";
		
		private const string FacebookLogin = "facebook_login";
		private const string DeepLinkLaunch = "deeplink_launch";
		private const string LoginScreen = "login_screen";
		private const string FirstLoginFromAccount = "firstLoginFromAccount";

        private const string FaqShow = "faqShow";
        private const string ConversationShow = "conversationShow";
        private const string ForumShow = "forumShow";
        private const string FbGroupShow = "fbGroupShow";

        private const string SuccessfullyInvitation = "successfullyInvitation";

        private const string FiveMinutsInGame = "fiveMinutsIngame";

        private const string InstagramShow = "instagramShow";
        private const string TwitterShow = "twitterShow";
        #endregion

		private const string EventKeyPrefix = "AdvertisingManager.";

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Captured when the manager is constructed, so TryTrackIngameTime measures five minutes
		/// from construction, not from any session start.
		/// </summary>
		private readonly DateTime _appStartTime = DateTime.Now;
		/// <summary>
		/// Cleared after the first in-game-time report, so later TryTrackIngameTime calls skip the
		/// time check for the rest of this instance's life.
		/// </summary>
		private bool _needTrackFiveMinuts = true;
    	/// <summary>
    	/// Gates only the Crittercism calls in LeaveBreadcrumb; Kayako breadcrumbs ignore it. It
    	/// stays false until SetCrittercismBreadcrumbEnabled sets it.
    	/// </summary>
    	private bool _isBreadcrumbsEnabled;

		/// <summary>
		/// Passes the same id to Crittercism, Kayako support and HasOffers, with no check for null
		/// or empty ids.
		/// </summary>
		public void SetUserId(string userId) {
			Crittercism.SetUsername(userId);
			AppViewModel.KayakoSupport.SetUserId(userId);
			HasOffersPlugin.SetUserId(userId);
		}

		public void SetCrittercismBreadcrumbEnabled(bool isEnabled) {
			_isBreadcrumbsEnabled = isEnabled;
		}

		/// <summary>
		/// Deleting the first-login key lets the onlyFirst check in TrackEvent pass again, so
		/// TryReportFirstLogin reports once more for the next account. All other event keys stay in
		/// place.
		/// </summary>
		public void Logout() {
			var settings = AppModel.Settings.Local;

			string firstLoginEventKey = string.Format("{0}{1}", EventKeyPrefix, FirstLoginFromAccount);
			if(settings.IsExist(firstLoginEventKey)) {
				settings.DeleteKey(firstLoginEventKey);
			}

			settings.Save();
		}

		public void ReportAppStart() {
			Log.Info("Report AppStart to advertising libs");
			Chartboost.CreateReceiver();
		}

		/// <summary>
		/// On the very first session, the retention and offline checks only store the current
		/// launch time and return false. The Facebook launch and install calls run on every
		/// session.
		/// </summary>
		public void ReportGameSessionStart() {
			ReportGameLaunch();
			TryReportDayOneRetention();
			TryReportDaySevenRetention();
            TryReportReturnAfterTwoWeekOffline();

			AppModel.Social.Facebook.TrackingManager.LogAppLaunch();
			AppModel.Social.Facebook.TrackingManager.LogAppInstall();
		}

		public void ReportAppStop() {
		}

		/// <summary>
		/// Not onlyFirst, so every call sends the event again and rewrites its settings key.
		/// </summary>
		public void ReportGameLaunch() {
			TrackEvent(GameLaunch, false, TrackingServices.GoogleAnalytics);
		}

		public void TryReportBecomeDepositor() {
            TrackEvent(BecomeDepositor, true, TrackingServices.GoogleAnalytics | TrackingServices.HasOffers | TrackingServices.Adjust);
		}

		public void ReportIntroScreen() {
			TrackEvent(WelcomeScreen, false, TrackingServices.GoogleAnalytics);
		}

		public void ReportLoginScreen() {
			TrackEvent(LoginScreen, false, TrackingServices.GoogleAnalytics);
		}

        /// <summary>
        /// The event is tracked inside the callback handed to DispatchOrEnqueue, not directly in
        /// this method; the same holds for the Facebook login and deeplink reports below.
        /// </summary>
        public void ReportJoinOrCreateAlliance()
        {
            AppModel.MainThread.DispatchOrEnqueue(
                "JoinOrCreateAlliance tracking",
                () => { TrackEvent(JoinOrCreateAlliance, false, TrackingServices.HasOffers | TrackingServices.Adjust); }
            );
        }

		public void ReportFacebookLogin() {
            AppModel.MainThread.DispatchOrEnqueue(
                "Facebook login tracking",
				() => { TrackEvent(FacebookLogin, true, TrackingServices.HasOffers | TrackingServices.Adjust); }
            );
		}

		public void ReportDeeplinkLaunch() {
            AppModel.MainThread.DispatchOrEnqueue(
                "Deeplink tracking",
				() => { TrackEvent(DeepLinkLaunch, false, TrackingServices.HasOffers); }
            );
		}

		/// <summary>
		/// Returns early while AppModel is not active, so no count is read or stored then.
		/// </summary>
		public void TryReportSuccessfullyInvitation() {
			if (!AppModel.IsActive) {
				return;
			}

			int inviteCount;
			using (var readContext = AppModel.ReadUser())
			{
				inviteCount = readContext.Invitation.AcceptedInvitations.Count;
			}

		    int knownInviteCount = AppModel.Settings.KnownAcceptedInvitesCount;
		    
            // The stored count is updated at once, even though the send is queued. For example, a
            // known count of 2 and a current count of 4 sends one event, not two, and stores 4. An
            // equal or lower count sends nothing.
            if (inviteCount > knownInviteCount)
            {
                AppModel.MainThread.DispatchOrEnqueue(
                    "Successfully invitation tracking",
                    () => { TrackEvent(SuccessfullyInvitation, false, TrackingServices.HasOffers); }
                );
		        AppModel.Settings.KnownAcceptedInvitesCount = inviteCount;
		    }
		}

		/// <summary>
		/// The level goes to HasOffers on every call. Both level events are onlyFirst and use all
		/// services. For example, a first call with level 12 tries both the fifth- and tenth-level
		/// events, and later calls send neither again.
		/// </summary>
		public void TryReportReachesLevel(int level) {
			SetUserLevelForPlugins(level);
			if(level >= 5) {
				TrackEvent(ReachesFifthLevel, true);
			}
			if(level >= 10) {
				TrackEvent(ReachesTenthLevel, true);
			}
		}

        public void TryReportFirstLogin() {
            TrackEvent(FirstLoginFromAccount, true, TrackingServices.HasOffers);
        }

		/// <summary>
		/// Based on the stored FirstLaunchDate; TrackDateRetention applies the exact-day rule.
		/// </summary>
		public void TryReportDayOneRetention() {
			TrackDateRetention(DayOneRetention, 1);
		}

		public void TryReportDaySevenRetention() {
			TrackDateRetention(DaySevenRetention, 7);
		}

		public void TryReportCompleteTutorial() {
			TrackEvent(CompleteTutorial, true, TrackingServices.GoogleAnalytics | TrackingServices.HasOffers | TrackingServices.Adjust);
		}

        public void TryReportReturnAfterTwoWeekOffline()
        {
            TrackReturnAfterOffline(ReturnAfterTwoWeekOffline, 14);
        }

        public void ReportFaqShow() {
            TrackEvent(FaqShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportForumShow() {
            TrackEvent(ForumShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportConversationShow() {
            TrackEvent(ConversationShow, false, TrackingServices.GoogleAnalytics);
        }
        public void ReportFacebookGroupShow() {
            TrackEvent(FbGroupShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportInstagramShow()
        {
            TrackEvent(InstagramShow, false, TrackingServices.GoogleAnalytics);
        }

        public void ReportTwitterShow()
        {
            TrackEvent(TwitterShow, false, TrackingServices.GoogleAnalytics);
        }

		/// <summary>
		/// Meant to be called repeatedly. The first call made more than five minutes after
		/// construction sends the event, and because that event is onlyFirst it fires at most once
		/// per install.
		/// </summary>
		public void TryTrackIngameTime() {
			var current = DateTime.Now;

			if (_needTrackFiveMinuts && ((current - _appStartTime) > TimeSpan.FromMinutes(5))) {
				_needTrackFiveMinuts = false;
				ReportTimeInGame(FiveMinutsInGame);
			}
		}

        /// <summary>
        /// Kayako gets the breadcrumb whenever it can be used, whatever the value of
        /// _isBreadcrumbsEnabled.
        /// </summary>
        public void LeaveBreadcrumb(string breadcrumb)
        {
            if (KayakoSupportManager.CanUse) {
                KayakoSupportManager.LeaveBreadcrumbs(breadcrumb);
            }

            // When IsCurrentUnsafe is false, the Crittercism call goes through DispatchOrEnqueue;
            // when it is true, the call is made directly. Both paths check _isBreadcrumbsEnabled.
            if (!AppModel.MainThread.IsCurrentUnsafe)
            {
                if (_isBreadcrumbsEnabled) {
                    AppModel.MainThread.DispatchOrEnqueue(
                        "Crittercism breadcrumb",
                        () => Crittercism.LeaveBreadcrumb(breadcrumb)
                    );
                }
                return;
            }

            if (_isBreadcrumbsEnabled) {
                Crittercism.LeaveBreadcrumb(breadcrumb);
            }
        }

        /// <summary>
        /// Returns true only when every selected service was reached. It returns false when an
        /// onlyFirst event was already recorded or when Adjust has no token for the event.
        /// </summary>
        private bool TrackEvent(string eventName, bool onlyFirst, TrackingServices services = TrackingServices.All)
        {
			var settings = AppModel.Settings.Local;

			string eventKey = string.Format("{0}{1}", EventKeyPrefix, eventName);

			// A repeatable event (onlyFirst false) passes this check even when its key already
			// exists.
			if (settings.IsExist(eventKey)) {
				if (onlyFirst) {
					return false;
				}
			}

			// The key is written and saved before any send, so an onlyFirst event counts as done
			// even if a later step returns false.
			settings.SetString(eventKey, "true");
			settings.Save();

			if ((services & TrackingServices.GoogleAnalytics) == TrackingServices.GoogleAnalytics) {
				GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().
					SetEventCategory("main").
					SetEventAction(eventName)
				);
			}

			if ((services & TrackingServices.AdWords) == TrackingServices.AdWords) {
				AdWords.ReportEvent(eventName);
			}

            if ((services & TrackingServices.HasOffers) == TrackingServices.HasOffers) {
				HasOffersPlugin.TrackEvent(eventName);
			}

		    // Adjust is checked last. A missing token logs an error and returns false after the
		    // other selected services have already received the event.
		    if ((services & TrackingServices.Adjust) == TrackingServices.Adjust) {
				string token = GetTokenForAdjustEvent(eventName);
				if (token == null) {
					Log.ErrorFormat("Event [Name={0}] hasn't token!", eventName);
					return false;
				}

				AdjustPlugin.TrackEvent(token);
			}
			Log.InfoFormat("Event [Name={0}] was tracked", eventName);
			return true;
		}

        /// <summary>
        /// Tracks a return after at least the given number of days since the previous recorded
        /// launch. It reports through AdWords only and is not onlyFirst, so it can fire on every
        /// long absence.
        /// </summary>
        private bool TrackReturnAfterOffline(string eventName, int days)
        {
            if (string.IsNullOrEmpty(eventName) || days <= 0) {
                return false;
            }

            var settings = AppModel.Settings.Local;

            // No stored launch time means a first run: store the current time and report nothing.
            if (!settings.IsExist("LastLaunchDate"))
            {
                settings.SetString("LastLaunchDate", DateTime.Now.ToBinary().ToString());
                settings.Save();
                return false;
            }

            string value = settings.GetString("LastLaunchDate");
            long binaryDateTime;
            // An unparseable value is replaced with the current time, so the next absence is
            // measured from this launch.
            if (!long.TryParse(value, out binaryDateTime))
            {
                Log.ErrorFormat("Cannot parse DateTime long from settings\nValue: '{0}'", value);
                settings.SetString("LastLaunchDate", DateTime.Now.ToBinary().ToString());
                settings.Save();
                return false;
            }

            var result = false;
            var dateTime = DateTime.FromBinary(binaryDateTime);
            var AfterBinary = dateTime.AddDays(days);
            // Example with days 14: a previous launch 15 days ago puts the threshold one day in
            // the past, so the event is tracked; a launch 13 days ago does not.
            if (AfterBinary.CompareTo(DateTime.Now) <= 0)
            {
                result = TrackEvent(eventName, false, TrackingServices.AdWords);
            }

            // LastLaunchDate is refreshed after every successful parse, tracked or not, so each
            // call measures from the call before it.
            settings.SetString("LastLaunchDate", DateTime.Now.ToBinary().ToString());
            settings.Save();
            return result;
        }

		/// <summary>
		/// Fires only when the first launch was exactly the given number of calendar days before
		/// today. With days 1, a first launch yesterday is tracked, while a first launch two days
		/// ago never will be. The event is onlyFirst, so a second session on the same day sends
		/// nothing.
		/// </summary>
		private bool TrackDateRetention(string eventName, int days) {
			var settings = AppModel.Settings.Local;

		    if (!settings.IsExist("FirstLaunchDate"))
		    {
		        settings.SetString("FirstLaunchDate", DateTime.Now.ToBinary().ToString());
		        settings.Save();
		        return false;
		    }

			string value = settings.GetString("FirstLaunchDate");
			long binaryDateTime;
			if (!long.TryParse(value, out binaryDateTime))
			{
				Log.ErrorFormat("Cannot parse DateTime long from settings\nValue: '{0}'", value);
				settings.SetString("FirstLaunchDate", DateTime.Now.ToBinary().ToString());
				settings.Save();
				return false;
			}

			var dateTime = DateTime.FromBinary(binaryDateTime);
			return dateTime.Date == DateTime.Now.AddDays(-days).Date 
                && TrackEvent(eventName, true, TrackingServices.GoogleAnalytics | TrackingServices.HasOffers | TrackingServices.Adjust);
		}

		private void SetUserLevelForPlugins(int level) {
			HasOffersPlugin.SetUserLevel(level);
		}

		/// <summary>
		/// The event is onlyFirst, so it is recorded once per install even though the send is
		/// queued.
		/// </summary>
		private void ReportTimeInGame(string eventName) {
            AppModel.MainThread.DispatchOrEnqueue(
                "Ingame time tracking",
                () => {TrackEvent(eventName, true, TrackingServices.HasOffers);}
            );
		}

		/// <summary>
		/// A null name gives a null token, which TrackEvent treats as a missing Adjust token.
		/// </summary>
		private static string GetTokenForAdjustEvent(string name) {
			if (name == null) {
				return null;
			}
			return GetTokenForEvent(name);
		}

		/// <summary>
		/// Only these eight events have Adjust tokens, read from BuildSettings; any other name
		/// returns null. Adding Adjust to another event therefore also needs a case here.
		/// </summary>
		private static string GetTokenForEvent(string name) {
			switch (name) {
				case BecomeDepositor:
					return BuildSettings.AdjustEventBecomeDepositor;
				case CompleteTutorial:
					return BuildSettings.AdjustEventCompleteTutorial;
				case DayOneRetention:
					return BuildSettings.AdjustEventDay1Retention;
				case DaySevenRetention:
					return BuildSettings.AdjustEventDay7Retention;
				case FacebookLogin:
					return BuildSettings.AdjustEventFbLogin;
				case JoinOrCreateAlliance:
					return BuildSettings.AdjustEventJoinOrCreateAlliance;
				case ReachesFifthLevel:
					return BuildSettings.AdjustEventReaches5Level;
				case ReachesTenthLevel:
					return BuildSettings.AdjustEventReaches10Level;
			}
			return null;
		}
	}
}
