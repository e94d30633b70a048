/*
 * Schedules and cancels device local notifications and keeps the planned ones in local settings.
 * It holds a flat list plus a per-type index that shares the same objects. Public Schedule and
 * Cancel methods build an int id by masking an object id to its low bits and OR-ing in a category
 * flag, or they use a fixed id. They then pass it to the private Schedule or Cancel, which do
 * their work through the main-thread dispatcher. Initialize must run first, because both
 * collections stay null until it does.
 */
using Assets.Dependencies.Notifications;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Units;
using Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Model.Base.Common.Notifications
{
	public class LocalNotificationsManager
	{
		private const string SettingName = "LocalNotificationsManager_PlannedNotifications";

		/// <summary>
		/// The mask keeps the low 21 bits of an object id, and each category flag sits above them,
		/// so ids from different categories do not collide. For example, building 5 becomes
		/// 0x40000005 and research 5 becomes 0x10000005.
		/// </summary>
		private const int IdMask = 0x1fffff;
		private const int BuildingFlag = 0x40000000;
		private const int DailyFlag = 0x20000000;
		private const int ResearchFlag = 0x10000000;
		private const int SkillFlag = 0x8000000;
		private const int TroopsFlag = 0x4000000;
		private const int CustomFlag = 0x2000000;
		private const int UnitFlag = 0x1000000;
		private const int ResourceBoostFlag = 0x800000;
		private const int ResourceConsumptionBoostFlag = 0x400000;
		private const int EffectFlag = 0x200000;
		/// <summary>
		/// Fixed ids for one-off notifications are CustomFlag plus a small number. They clash with
		/// no masked category id, because those ids carry a different flag bit.
		/// </summary>
		private const int SecondDayNotification = 0x2000001;
		private const int ThirdDayNotification = 0x2000002;
		private const int SeventDayNotification = 0x2000003;
		private const int TwentyEighthDayNotification = 0x2000004;
		private const int NoviceProtection2DaysLeft = 0x200000A;
		private const int NoviceProtection1DaysLeft = 0x200000B;
		private const int NoviceProtection10HoursLeft = 0x200000C;
		private const int NoviceProtection5HoursLeft = 0x200000D;
		private const int NoviceProtection1HourLeft = 0x200000E;
		private const int ResourcesConversionFinished = 0x2000014;
		private const int RobberyAvailable = 0x2000015;
		private const int DailyQuestsRefresh = 0x2000016;
		private const int AggressivePackExpired = 0x2000017;
		private const int LoyaltyProgramExpired = 0x2000018;
		private const int AddedNewRaidLocations = 0x2000019;
		private const int ChestUpdated = 0x200001A;
		private const int GiftsAvailable = 0x200001B;

		/// <summary>
		/// A pause in minutes per notification type. A new notification of that type is suppressed
		/// when it falls within the pause on either side of one already planned. Types missing from
		/// this table have no pause.
		/// </summary>
		private static readonly Dictionary<int, int> NotificationPauses = new Dictionary<int, int>();

		private List<LocalNotification> _plannedNotifications;
		private Dictionary<int, List<LocalNotification>> _plannedNotificationsByType;

		/// <summary>
		/// Maps an effect type to its localization key. Effect types not listed here get no expiry
		/// notification.
		/// </summary>
		private readonly Dictionary<int, string> _notificationKeysToEffectId = new Dictionary<int, string>
		{
			{ 3, "notification-troopsAutoHideExpired" },
		};

		static LocalNotificationsManager()
		{
			NotificationPauses = new Dictionary<int, int>();
			NotificationPauses.Add((int)NotificationTypeId.CaravansCameToRecipient, 10);
			NotificationPauses.Add((int)NotificationTypeId.UnitReturned, 10);
			NotificationPauses.Add((int)NotificationTypeId.Virality, 6 * 60);
			NotificationPauses.Add((int)NotificationTypeId.RobberyAvailable, 10);
			NotificationPauses.Add((int)NotificationTypeId.DailyQuestsRefresh, 10);
		}

		/// <summary>
		/// An empty setting starts both collections empty. Otherwise the stored list is loaded,
		/// entries already past on the server clock are dropped, and the per-type index is rebuilt.
		/// The index holds only the current user's entries, while the flat list keeps every user's.
		/// </summary>
		public void Initialize()
		{
			var value = AppModel.Settings.Local.GetString(SettingName);
			if (string.IsNullOrEmpty(value))
			{
				_plannedNotifications = new List<LocalNotification>();
				_plannedNotificationsByType = new Dictionary<int, List<LocalNotification>>();
			}
			else
			{
				_plannedNotifications = JsonMain.FromJsonStr<List<LocalNotification>>(value, false);

				// Dropped entries leave the stored setting only on the next save.
				_plannedNotifications.RemoveAll(n => n.Time < AppModel.ServerTime.UtcNow);

				_plannedNotificationsByType = new Dictionary<int, List<LocalNotification>>();
				var types = _plannedNotifications.Select(n => n.TypeId).Distinct();
				foreach (var typeId in types)
				{
					// Each type gets a list built from the shared objects, so later time changes
					// made through either collection show in both.
					Func<LocalNotification, bool> predicate = notification => notification.TypeId == typeId && notification.UserId == AppModel.UserId;
					List<LocalNotification> collection = _plannedNotifications.Where(predicate).ToList();
					_plannedNotificationsByType.Add(typeId, collection);
				}
			}
		}

		/// <summary>
		/// Creation and the enabled flag both default to true, and the clock defaults to device
		/// UTC. When the app model is active, existing planned notifications, the user's
		/// notification settings and the server clock refine them. Localized title and body are
		/// built before any of these checks.
		/// </summary>
		private void Schedule(NotificationTypeId typeId, int id, DateTime finishTime, string localizationKey, params object[] objects)
		{
			AppModel.MainThread.DispatchOrEnqueue("LocalNotificationsManager.Schedule", () =>
			{
				var now = DateTime.UtcNow;
				var title = Localizer.Instance.Localize("notification-local-title");
				var body = Localizer.Instance.Localize(localizationKey, objects);
				var create = true;
				var enabled = true;
				var notification = new LocalNotification(id, typeId, finishTime);
				LocalNotification oldNotification = null;

				if (AppModel.IsActive)
				{
					using (var user = AppModel.ReadUserOrUseCurrent())
					{
						List<LocalNotification> collection;
						if (_plannedNotificationsByType.TryGetValue((int)typeId, out collection))
						{
							int pause;
							bool pauseExist = NotificationPauses.TryGetValue((int)typeId, out pause);
							foreach (var n in collection)
							{
								// The window is open on both sides. With the Virality pause of 360
								// minutes and an existing entry at 12:00, a new time of 15:00 lies
								// inside 06:00 to 18:00 and is not created. The entry with the
								// same id counts here too.
								if (pauseExist && n.Time.AddMinutes(-pause) < finishTime && n.Time.AddMinutes(pause) > finishTime)
								{
									create = false;
								}

								if (n.Id == id)
								{
									oldNotification = n;
								}

								// Stops scanning once both facts are known, since neither can
								// change afterwards.
								if (!create && oldNotification != null)
								{
									break;
								}
							}
						}

						// A Disabled state blocks creation. Any state other than Enabled still
						// schedules, but the notification is passed as disabled.
						var state = user.Notifications.GetNotificationState(typeId);
						create &= state != NotificationState.Disabled;
						enabled = state == NotificationState.Enabled;

						now = AppModel.ServerTime.UtcNow;
					}
				}

				// Truncated to whole seconds, so a time less than a second away counts as zero and
				// is dropped below.
				var seconds = (int)(finishTime - now).TotalSeconds;

				if (seconds <= 0)
				{
					return;
				}

				// An existing entry with the same id is still updated and rescheduled even when a
				// pause or a Disabled state ruled out creating a new one.
				if (!create && oldNotification == null)
				{
					return;
				}

				if (oldNotification == null)
				{
					AddNotification(notification);
				}
				else
				{
					ChangeNotification(notification, oldNotification);
				}

				// Cancelling first leaves the device with only one pending notification per id.
				LocalNotifications.Cancel(id);
				LocalNotifications.Schedule(id, enabled, title, body, seconds, (int)typeId);
			});
		}

		/// <summary>
		/// A native cancel runs even when the id is not in the planned list.
		/// </summary>
		private void Cancel(int id)
		{
			AppModel.MainThread.DispatchOrEnqueue("LocalNotificationsManager.Cancel", () =>
			{
				RemoveNotification(id);
				LocalNotifications.Cancel(id);
			});
		}

		/// <summary>
		/// Creates the type bucket on first use, then saves the whole list.
		/// </summary>
		private void AddNotification(LocalNotification notification)
		{
			_plannedNotifications.Add(notification);
			List<LocalNotification> notificationsOfType;
			if (!_plannedNotificationsByType.TryGetValue(notification.TypeId, out notificationsOfType))
			{
				notificationsOfType = new List<LocalNotification>();
				_plannedNotificationsByType.Add(notification.TypeId, notificationsOfType);
			}
			notificationsOfType.Add(notification);
			SaveNotifications();
		}

		/// <summary>
		/// Only the existing object is updated. Both collections hold that object, so they stay
		/// consistent without re-indexing.
		/// </summary>
		private void ChangeNotification(LocalNotification notification, LocalNotification oldNotification)
		{
			oldNotification.UserId = AppModel.UserId;
			oldNotification.Time = notification.Time;
			SaveNotifications();
		}

		/// <summary>
		/// An id that is not planned is a no-op and causes no save.
		/// </summary>
		private void RemoveNotification(int id)
		{
			var index = _plannedNotifications.FindIndex(n => n.Id == id);
			if (index == -1)
			{
				return;
			}

			var notification = _plannedNotifications[index];
			_plannedNotifications.RemoveAt(index);
			List<LocalNotification> collection;
			if (_plannedNotificationsByType.TryGetValue(notification.TypeId, out collection))
			{
				collection.RemoveAll(n => n.Id == id);
			}
			SaveNotifications();
		}

		/// <summary>
		/// Serializes the full list, including other users' entries, and saves the settings at
		/// once.
		/// </summary>
		private void SaveNotifications()
		{
			AppModel.Settings.Local.SetString(SettingName, JsonMain.ToJsonStr(_plannedNotifications, false));
			AppModel.Settings.Local.Save();
		}

		/// <summary>
		/// Only units moving forward are handled. A trading payload is checked first, and a unit
		/// with neither payload schedules nothing.
		/// </summary>
		public void ScheduleUnit(Unit unit)
		{
			if (unit.TradingPayload != null && unit.StateMovingForward != null)
			{
				ScheduleCaravansCameToRecipient(unit.UnitId, unit.StateMovingForward.ArrivalTime);
			}
			else if (unit.TroopsPayload != null && unit.StateMovingForward != null)
			{
				ScheduleUnitArrival(unit.UnitId, unit.StateMovingForward.ArrivalTime);
			}
		}

		private void ScheduleUnitArrival(long unitId, DateTime finishTime)
		{
			// The long unit id is cast to int before masking, so only its low 21 bits count.
			// Caravans and troop units share UnitFlag, so CancelUnit clears either kind.
			Schedule(NotificationTypeId.UnitArrived, (int)unitId & IdMask | UnitFlag, finishTime, "noification-unit-arrival");
		}

		private void ScheduleCaravansCameToRecipient(long unitId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.CaravansCameToRecipient, (int)unitId & IdMask | UnitFlag, finishTime, "notification-caravan-arrival");
		}

		public void ScheduleGifts(DateTime finishTime)
		{
			if (AppModel.Settings.Features.GiftsLocalNotificationEnabled)
			{
				Schedule(NotificationTypeId.GiftsAvailable, GiftsAvailable, finishTime, "notification-gifts-available");
			}
		}

		public void ScheduleResourceBoostExpiration(int boostType, DateTime finishTime)
		{
			Schedule(NotificationTypeId.ResourceBoostExpired, (boostType & IdMask) | ResourceBoostFlag, finishTime, "noification-resourceBoost-expired");
		}

		public void ScheduleResourceConsumptionBoostExpiration(int consumptionBoostType, DateTime finishTime)
		{
			Schedule(NotificationTypeId.ResourceConsumptionBoostExpired, (consumptionBoostType & IdMask) | ResourceConsumptionBoostFlag, finishTime, "noification-resourceConsumptionBoost-expired");
		}

		public void ScheduleBuilding(int buildingId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.BuildingFinished, (buildingId & IdMask) | BuildingFlag, finishTime, "notification-local-buildingFinished");
		}

		public void ScheduleResearch(int typeId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.ResearchFinished, (typeId & IdMask) | ResearchFlag, finishTime, "notification-local-research");
		}

		public void ScheduleSkill(int typeId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.SkillFinished, (typeId & IdMask) | SkillFlag, finishTime, "notification-local-skill");
		}

		public void ScheduleTroops(int orderId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.TroopsFinished, (orderId & IdMask) | TroopsFlag, finishTime, "notification-local-troops");
		}

		public void ScheduleDailyQuest(int questId, DateTime finishTime)
		{
			Schedule(NotificationTypeId.DailyQuestFinished, (questId & IdMask) | DailyFlag, finishTime, "notification-local-dailyQuest");
		}

		public void ScheduleResourcesConversion(DateTime finishTime)
		{
			Schedule(NotificationTypeId.ResourcesConversionFinished, ResourcesConversionFinished, finishTime, "notification-ResourcesConversion");
		}

		public void ScheduleRobberyAvailable(DateTime finishTime)
		{
			Schedule(NotificationTypeId.RobberyAvailable, RobberyAvailable, finishTime, "notification-RobberyAvailable");
		}

		public void ScheduleDailyQuestsRefresh(DateTime finishTime)
		{
			Schedule(NotificationTypeId.DailyQuestsRefresh, DailyQuestsRefresh, finishTime, "notification-DailyQuestsRefresh");
		}

		public void ScheduleAggressivePackExpired(DateTime finishTime)
		{
			// Fires one hour before the pack actually expires.
			Schedule(NotificationTypeId.AggressivePackExpired, AggressivePackExpired, finishTime.AddHours(-1), "notification-AggressivePackExpired");
		}

		public void ScheduleChest(DateTime finishTime)
		{
			Schedule(NotificationTypeId.AvailableChestAward, ChestUpdated, finishTime, "notification-chest-award");
		}

		public void ScheduleEffectExpiringNotification(int effectType, DateTime finishTime)
		{
			string localizationKey;
			// An unknown effect type returns without scheduling anything.
			if (!_notificationKeysToEffectId.TryGetValue(effectType, out localizationKey))
			{
				return;
			}

			Schedule(NotificationTypeId.UserEffectExpired, (effectType & IdMask) | EffectFlag, finishTime, localizationKey);
		}

		public void CancelBuilding(int buildingId)
		{
			Cancel((buildingId & IdMask) | BuildingFlag);
		}

		public void CancelDailyQuest(int questId)
		{
			Cancel((questId & IdMask) | DailyFlag);
		}

		public void CancelResearch(int typeId)
		{
			Cancel((typeId & IdMask) | ResearchFlag);
		}

		public void CancelSkill(int typeId)
		{
			Cancel((typeId & IdMask) | SkillFlag);
		}

		public void CancelTroops(int orderId)
		{
			Cancel((orderId & IdMask) | TroopsFlag);
		}

		public void CancelRobberyAvailable()
		{
			Cancel(RobberyAvailable);
		}

		public void CancelUnit(long unitId)
		{
			Cancel(((int)unitId & IdMask) | UnitFlag);
		}

		/// <summary>
		/// All times come from the user's normalization time. The four Virality reminders fall 2,
		/// 3, 7 and 28 days later, so the smallest gap is a whole day, far more than their 6-hour
		/// pause. Times already past are dropped inside Schedule.
		/// </summary>
		public void ScheduleNotifications(UserReadContext user)
		{
			var now = user.Normalization.Time;
			Schedule(NotificationTypeId.Virality, SecondDayNotification, now.AddDays(2), "notification-2-day");
			Schedule(NotificationTypeId.Virality, ThirdDayNotification, now.AddDays(3), "notification-3-day");
			Schedule(NotificationTypeId.Virality, SeventDayNotification, now.AddDays(7), "notification-7-day");
			Schedule(NotificationTypeId.Virality, TwentyEighthDayNotification, now.AddDays(28), "notification-28-day");
			ScheduleNoviceProtection(user, NoviceProtection2DaysLeft, TimeSpan.FromDays(2), "notification-NoviceProtection2DaysLeft");
			ScheduleNoviceProtection(user, NoviceProtection1DaysLeft, TimeSpan.FromDays(1), "notification-NoviceProtection1DaysLeft");
			ScheduleNoviceProtection(user, NoviceProtection10HoursLeft, TimeSpan.FromHours(10), "notification-NoviceProtection10HoursLeft");
			ScheduleNoviceProtection(user, NoviceProtection5HoursLeft, TimeSpan.FromHours(5), "notification-NoviceProtection5HoursLeft");
			ScheduleNoviceProtection(user, NoviceProtection1HourLeft, TimeSpan.FromHours(1), "notification-NoviceProtection1HourLeft");
			if (AppModel.Settings.Features.LoyaltyProgramEnabled)
			{
				// Midnight of the current day plus 47 hours is 23:00 of the next day, whatever
				// time of day the call happens.
				Schedule(NotificationTypeId.LoyaltyProgramExpired, LoyaltyProgramExpired, now.Date.AddHours(47), "notification-LoyaltyProgramExpired");
			}

			// Runs only within 7 calendar days of registration and when the user has a map
			// position. It fires at the next midnight.
			if ((now.Date - user.Experience.RegistratinTime.Date).Days <= 7 && user.MapPos != null)
			{
				Schedule(NotificationTypeId.AddedNewRaidLocations, AddedNewRaidLocations, now.Date.AddHours(24), "notification-AddedNewRaidLocations");
			}

			user.Quests.ScheduleQuestNotification();
		}

		/// <summary>
		/// The finish time is registration plus the novice period minus the time left. With 5
		/// novice days and 1 day left, it fires 4 days after registration. Reminders whose time has
		/// already passed are discarded by Schedule.
		/// </summary>
		private void ScheduleNoviceProtection(UserReadContext user, int id, TimeSpan timeLeft, string localizationKey)
		{
			var length = TimeSpan.FromDays(StaticData.Current.NoviceUserDays);
			var finish = user.Experience.RegistratinTime.Add(length - timeLeft);
			Schedule(NotificationTypeId.NoviceProtection, id, finish, localizationKey);
		}
	}
}
