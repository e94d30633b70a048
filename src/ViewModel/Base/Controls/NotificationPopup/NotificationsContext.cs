/*
 * Drives the notification popup: it listens for notifications added to the user's queue, tells
 * listeners when a new one reaches the head, and fills its child contexts with the notification
 * chosen for display. Refresh only peeks at the queue and raises OnNotificationAdded with a
 * display mode computed against the notification already shown. PeekNotification or
 * DequeueNotification must then be called to actually show it, which records it in
 * _currentNotification. OnClick acts on that recorded notification and raises OnClose with true,
 * and SkipAllNotifications empties the queue and forgets it.
 */
using System;
using System.Threading;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using Notification = Assets.Model.Base.Gameplay.Misc.Notification;

namespace Assets.ViewModel.Base.Controls.NotificationPopup
{
	public class NotificationsContext : RefreshableContext
	{
		/// <summary>
		/// Set by Refresh from the head of the queue, so it can name a notification that has not
		/// yet been shown through ShowNotification.
		/// </summary>
		public UiNotificationTypeId CurrentNotificationTypeId;

		public readonly QuestRewardNotificationContext QuestReward = new QuestRewardNotificationContext();
		public readonly NotificationInfoContext NotificationInfo = new NotificationInfoContext();
		public readonly IntProperty ContentTypeId = new IntProperty();

		public readonly BoolProperty IsClickable = new BoolProperty();

		/// <summary>
		/// The notification last shown. Refresh and ShowNotification compare against it by
		/// reference so the same queue head is not announced or filled twice.
		/// </summary>
		private Notification _currentNotification;

		private Action<bool> _onClose;

		private Action _onNotificationAdded;

		public event Action<bool> OnClose
		{
			add
			{
				// Lock-free add: if another thread replaced _onClose between the read and the
				// exchange, CompareExchange returns the newer delegate and the loop retries with
				// it. The remove accessor and OnNotificationAdded use the same loop.
				Action<bool> action = _onClose;
				Action<bool> previous;
				do
				{
					previous = action;
					action = Interlocked.CompareExchange(ref _onClose, (Action<bool>)Delegate.Combine(previous, value), action);
				}
				while (action != previous);
			}
			remove
			{
				Action<bool> action = _onClose;
				Action<bool> previous;
				do
				{
					previous = action;
					action = Interlocked.CompareExchange(ref _onClose, (Action<bool>)Delegate.Remove(previous, value), action);
				}
				while (action != previous);
			}
		}

		public event Action OnNotificationAdded
		{
			add
			{
				Action action = _onNotificationAdded;
				Action previous;
				do
				{
					previous = action;
					action = Interlocked.CompareExchange(ref _onNotificationAdded, (Action)Delegate.Combine(previous, value), action);
				}
				while (action != previous);
			}
			remove
			{
				Action action = _onNotificationAdded;
				Action previous;
				do
				{
					previous = action;
					action = Interlocked.CompareExchange(ref _onNotificationAdded, (Action)Delegate.Remove(previous, value), action);
				}
				while (action != previous);
			}
		}

		public NotificationDisplayMode DisplayMode { get; private set; }

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Notifications.NotificationAdded);
		}

		protected override void Refresh(UserReadContext user)
		{
			// Peek leaves the notification queued. An empty queue or an unchanged head is ignored.
			Notification notification = user.Notifications.Peek();
			if (notification == null)
			{
				return;
			}
			if (notification == _currentNotification)
			{
				return;
			}
			// The mode compares the new head with the previously shown notification, which Refresh
			// does not replace.
			DisplayMode = NotificationHelper.GetDisplayMode(notification, _currentNotification);
			CurrentNotificationTypeId = notification.TypeId;
			if (_onNotificationAdded != null)
			{
				_onNotificationAdded();
			}
		}

		public bool PeekNotification()
		{
			bool result;
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				result = ShowNotification(user, user.Notifications.Peek());
			}
			return result;
		}

		public bool DequeueNotification()
		{
			bool result;
			using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
			{
				// Unlike PeekNotification, this removes the head from the queue before showing it.
				result = ShowNotification(user, user.Notifications.Dequeue());
			}
			return result;
		}

		public void SkipAllNotifications()
		{
			using (UserReadContext userReadContext = AppModel.ReadUserOrUseCurrent())
			{
				userReadContext.Notifications.Clear();
			}
			// Cleared so a later notification identical by reference to the old one is shown again
			// rather than treated as already displayed.
			_currentNotification = null;
		}

		private bool ShowNotification(UserReadContext user, Notification notification)
		{
			if (notification == null)
			{
				return false;
			}
			if (notification == _currentNotification)
			{
				// Already shown: report success without refilling the child contexts.
				return true;
			}
			_currentNotification = notification;
			NotificationHelper.NotificationContentType contentType = NotificationHelper.GetContentType(notification.TypeId);
			// The view reads ContentTypeId to choose a layout. Only QuestReward content goes to
			// QuestReward, and every other type goes to NotificationInfo.
			ContentTypeId.Set((int)contentType);
			switch (contentType)
			{
			case NotificationHelper.NotificationContentType.QuestReward:
				QuestReward.Set(user, notification);
				break;
			default:
				NotificationInfo.Set(user, notification);
				break;
			}
			IsClickable.Set(NotificationHelper.CheckIfIsClickable(notification.TypeId));
			return true;
		}

		public void OnClick()
		{
			if (_currentNotification == null)
			{
				return;
			}
			NotificationHelper.ClickNotification(_currentNotification);
			// Listeners of OnClose receive true after the click action has run. With no current
			// notification, nothing is raised.
			if (_onClose != null)
			{
				_onClose(true);
			}
		}
	}
}
