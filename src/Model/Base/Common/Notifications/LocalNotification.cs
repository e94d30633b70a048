/*
 * A planned local notification as it is stored in local settings: its id, numeric type, owning
 * user and fire time.
 */
using Assets.Model.Base.Gameplay.Misc;
using Json;

using System;

namespace Assets.Model.Base.Common.Notifications
{
	public class LocalNotification
	{
		[JsonAttribute("i")]
		public int Id;
		[JsonAttribute("t")]
		public int TypeId;
		[JsonAttribute("u")]
		public long UserId;
		[JsonAttribute("k")]
		public DateTime Time;

		public LocalNotification()
		{
		}

		/// <summary>
		/// Stamps the notification with the user who is current when it is created.
		/// </summary>
		public LocalNotification(int id, NotificationTypeId typeId, DateTime time)
		{
			Id = id;
			TypeId = (int)typeId;
			UserId = AppModel.UserId;
			Time = time;
		}
	}
}
