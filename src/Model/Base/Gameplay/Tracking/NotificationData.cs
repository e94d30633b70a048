/*
 * JSON shape of one notification record, keyed by full field names.
 */
using Json;
using System;


namespace Assets.Model.Base.Gameplay.Tracking
{
    public class NotificationData
    {
        [Json.Json("Id")]
        public string Id;

        [Json.Json("IsLocal")]
        public bool isLocal;

        [Json.Json("TypeId")]
        public int TypeId;

        [Json.Json("Action")]
        public int Action;

        [Json.Json("ReceivingDate")]
        public DateTime? ReceivingDate;

        [Json.Json("IsFailed")]
        public bool IsFailed;

        /// <summary>
        /// The field Date maps to the JSON key SendingDate, not Date.
        /// </summary>
        [Json.Json("SendingDate")]
        public DateTime? Date;

        [Json.Json("GroupId")]
        public int? GroupId;
    }
}
