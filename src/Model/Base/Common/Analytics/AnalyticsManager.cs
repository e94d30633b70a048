/*
 * Wraps Google Analytics screen and event logging with input checks and caught exceptions. It also
 * runs game-server commands for battle report actions, rate results and sharing, and reports how
 * the app was opened in relation to notifications. The notification path reads the open reason
 * from NotificationsNativeHelper. TrackNotifications then collects the failed actions stored
 * natively plus the current one and sends them in a single LogNotificationClientActionsCmd.
 * Success removes the stored notifications; an error marks the last notification as failed, so it
 * is sent with a later batch.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Base.Common.Analytics.Commands;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Battle;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Tracking;
using Assets.Model.Base.Network;
using Assets.Model.Base.Network.GameServer;
using Assets.Dependencies.Advertising.GoogleAnalyticsV3;
using Assets.Dependencies.Logging;
using Assets.Dependencies.Notifications;
using Json;

namespace Assets.Model.Base.Common.Analytics {
    using Data;

    public class AnalyticsManager
    {
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// On a fresh launch that is not from a notification click, a notification received longer
        /// ago than this is not reported.
        /// </summary>
        private static readonly TimeSpan NotificationTimeout = TimeSpan.FromMinutes(30);

		/// <summary>
		/// Codes compared against the value returned by NotificationsNativeHelper.GetOpenReason.
		/// </summary>
		private const int OpenFromTray = 0;
		private const int OpenFromIcon = 1;
		private const int OpenFromNotification = 2;

		/// <summary>
		/// Set when a batch command starts and cleared in its IfFinished callback, so a second
		/// batch cannot start while one is running.
		/// </summary>
		private bool _isStarting = false;

        public void LogScreen(string screen)
        {
            if (string.IsNullOrEmpty(screen))
            {
                return;
            }
            try
            {
                GoogleAnalyticsV3.getInstance().LogScreen(screen);
            } catch (Exception e)
            {
                Log.Error("Failed to send screen to Google Analytics", e);
            }
        }

        /// <summary>
        /// Category and action are required; label and count pass straight to Google Analytics.
        /// Send failures are logged and swallowed.
        /// </summary>
        public void LogEvent(string category, string action, string label = null, long count = 0)
        {
            if (string.IsNullOrEmpty(category))
            {
                Log.Warn("Empty category name");
                return;
            }
            if (string.IsNullOrEmpty(action))
            {
                Log.Warn("Empty action name");
                return;
            }
            try
            {
                GoogleAnalyticsV3.getInstance().LogEvent(category, action, label, count);
            }
            catch (Exception e)
            {
                Log.Error("Failed to send event to Google Analytics", e);
            }
        }

		/// <summary>
		/// Does nothing when background game commands are not allowed. Exceptions from building or
		/// running the command are logged, not rethrown.
		/// </summary>
		public void TryLogBattleReportAction(long messageId, LogBattleAction action) {
			if (!AppModel.BackgroundGameCmdAllowed) {
				return;
			}

			try {
				switch (action)
				{
					case LogBattleAction.Opening:
						new LogBattleReportOpeningCmd(messageId).Execute();
						break;
					case LogBattleAction.Finish:
						new LogBattleReportFinishCmd(messageId).Execute();
						break;
					case LogBattleAction.Cancel:
						new LogBattleReportCancelingCmd(messageId).Execute();
						break;
					default:
						Log.Error("Unknown LogBattleAction type");
						break;
				}
			}
			catch (Exception e) {
				Log.Error(e);
			}
		}

		/// <summary>
		/// Runs the server command before the Google Analytics event. RateTypeHelper throws for an
		/// unknown type, and this method does not catch that exception.
		/// </summary>
		public void LogRateResult(RateType type, int mark, bool isGood) { 
			new TrackRateResultCmd(type, mark, isGood).Execute();
			AppModel.Analytics.LogEvent(EventCategory.Rate.ToString(),
				RateTypeHelper.GetTypeName(type),
				null,
				0 //count
			);
		}

		/// <summary>
		/// For an app that is already running: isNewGame is false, so the
		/// NotificationTrackingDisabled feature flag applies. Only an open from a notification
		/// counts as fromIntent.
		/// </summary>
		public void TrackNotificationAtMomemt() {
			try {
				switch (NotificationsNativeHelper.GetOpenReason())
				{
					case OpenFromTray:
						TrackNotifications(PushNotificationClientActionId.OpenAfterTrayClick, false, false);
						break;
					case OpenFromIcon:
						TrackNotifications(PushNotificationClientActionId.OpenAfterIconClick, false, false);
						break;
					case OpenFromNotification:
						TrackNotifications(PushNotificationClientActionId.OpenAfterNotificationClick, false, true);
						break;
					default:
						Log.Error("Unknown open reason");
						break;
				}
			}
			catch (Exception e) {
				Log.Error(e);
			}
        }

        /// <summary>
        /// For a fresh launch: isNewGame is true, and any open reason other than a notification
        /// click is reported as a launch from the icon.
        /// </summary>
        public void TrackNotificationAtLaunch() {
            try {
            	bool fromIntent = NotificationsNativeHelper.GetOpenReason() == OpenFromNotification;
            	var actionId = fromIntent ? PushNotificationClientActionId.LaunchAfterNotificationClick : PushNotificationClientActionId.LaunchAfterIconClick;
				TrackNotifications(actionId, true, fromIntent);
            }
            catch (Exception e) {
                Log.Error(e);
            }
        }

		public void LogViralitySharing(int form, bool buttonClicked, string appName = null, long? questId = null) {
			new LogViralitySharingCmd(form, buttonClicked, appName, questId).Execute();
		}

		private void TrackNotifications(PushNotificationClientActionId actionId, bool isNewGame, bool fromIntent) {
			if (_isStarting) {
				return;
			}

        	var last = NotificationsNativeHelper.GetLastNotification();
			if (last == null) {
				return;
			}

			// When the app is inactive, or when a running app has tracking disabled, this only
			// marks the last notification as failed, so it can be sent later with the failed
			// batch.
			if (!AppModel.IsActive || (!isNewGame && AppModel.Settings.Features.NotificationTrackingDisabled)) {
				NotificationsNativeHelper.MarkLastAsFailed(last.Id, actionId);
				return;
			}

			var actions = new List<PushNotificationClientAction>();

			var failed = GetFailed();
			// Ends as the id of the last entry in the failed list.
			var failedClickId = String.Empty;
			if (failed != null) {
				foreach (var failedNotification in failed) {
					var action = new PushNotificationClientAction {
						ActionId = (PushNotificationClientActionId) failedNotification.Action,
						LocalNotification = failedNotification.isLocal,
						PushNotificationTypeId = failedNotification.TypeId,
						ReceivingDate = failedNotification.ReceivingDate,
						GroupId = failedNotification.GroupId,
					};

					actions.Add(action);
					failedClickId = failedNotification.Id;
				}
			}

			bool markLast = true;
			var timeFromLastNotify = last.ReceivingDate.HasValue ? AppModel.ServerTime.UtcNow - last.ReceivingDate.Value : (TimeSpan?) null;
			var longAgo = timeFromLastNotify.HasValue && timeFromLastNotify.Value > NotificationTimeout;

			// If the last notification is already the latest failed entry, it is not added twice
			// and is not marked failed again on error.
			if (!String.IsNullOrEmpty(failedClickId) && failedClickId == last.Id) {
				markLast = false;
			} else if (!isNewGame || fromIntent || !longAgo) {
				var current = new PushNotificationClientAction {
					ActionId = actionId,
					LocalNotification = last.isLocal,
					PushNotificationTypeId = last.TypeId,
					ReceivingDate = last.ReceivingDate,
					GroupId = last.GroupId
				};

				actions.Add(current);
			}

			if (actions.Count == 0) {
				return;
            }

            if (!AppModel.IsActive) {
                return;
            }

            _isStarting = true;
			var cmd = new LogNotificationClientActionsCmd(actions);
			// Success clears all stored notifications, failure marks the last one failed when
			// markLast is set, and _isStarting resets either way.
			cmd.
				IfOk((cmd1) => NotificationsNativeHelper.RemoveNotifications()).
				IfError((cmd1 => {
					if (markLast) {
						NotificationsNativeHelper.MarkLastAsFailed(last.Id, actionId);
					}

				})).
				IfFinished(cmd1 => _isStarting = false).
				Execute();
		}

		/// <summary>
		/// Native storage holds a JSON list of JSON strings, each parsed into NotificationData;
		/// unparseable items are skipped with a warning. Returns null when storage is empty or the
		/// outer list cannot be parsed.
		/// </summary>
		private static List<NotificationData> GetFailed() {
			var json = NotificationsNativeHelper.GetFailedsJson();
			if(String.IsNullOrEmpty(json)) {
				return null;
			}

			var result = new List<NotificationData>();
			var actionsJsons = json.FromJsonStr<List<String>>();
			if (actionsJsons == null) {
				return null;
			}

			foreach (var actionJson in actionsJsons) {
				var item = actionJson.FromJsonStr<NotificationData>();
				if (item == null) {
					Log.Warn("Error at parsing notification data");
					continue;
				}

				result.Add(item);
			}

			return result;
		}
    }
}
