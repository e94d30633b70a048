/*
 * One client-side notification event as sent by LogNotificationClientActionsCmd, serialized with
 * short keys.
 */
using System;
using Json;

namespace Assets.Model.Base.Gameplay.Tracking
{
    public class PushNotificationClientAction
    {
        [Json.Json("t")]
        public int PushNotificationTypeId;

        [Json.Json("l")]
        public bool LocalNotification;

        [Json.Json("a")]
        public PushNotificationClientActionId ActionId;

        /// <summary>
        /// Moved from device time to server time before sending.
        /// </summary>
        [Json.Json("d")]
        public DateTime? ReceivingDate;

        [Json.Json("gi")]
        public int? GroupId;
    }
}
