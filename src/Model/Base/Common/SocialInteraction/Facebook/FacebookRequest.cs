using System;
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
    public class FacebookRequests
    {
        [Json.JsonAttribute("data")]
        public List<FacebookRequest> Data;

        /// <summary>
        /// A null argument selects requests that carry no data. Otherwise the data must match
        /// exactly, case-sensitive.
        /// </summary>
        public List<FacebookRequest> GetByData(string data)
        {
            return data != null
                ? Data.Where(request => request.Data != null && request.Data.Equals(data)).ToList()
                : Data.Where(request => request.Data == null).ToList();
        }

        /// <summary>
        /// This is a substring match: a request is kept when its data contains any of the given
        /// strings. A null array selects requests without data.
        /// </summary>
        public List<FacebookRequest> GetByContainsData(params string[] data)
        {
            return data != null
                ? Data.Where(
                    request => request.Data != null && data.Any(request.Data.Contains)).
                    ToList()
                : Data.Where(request => request.Data == null).ToList();
        }
    }

    public class FacebookRequest
    {
        [Json.JsonAttribute("id")]
        public string Id;
        [Json.JsonAttribute("created_time")]
        public string CreationTimeStr;
        [Json.JsonAttribute("data")]
        public string Data;
        [Json.JsonAttribute("message")]
        public string Message;

        [Json.JsonAttribute("to")]
        public FacebookNote To;
        [Json.JsonAttribute("from")]
        public FacebookNote From;

        [Json.JsonAttribute("application")]
        public FacebookApplication Application;

        [JsonSkip]
        private DateTime? _creationTime;
        [JsonSkip]
        public DateTime CreationTime
        {
            get
            {
                // Parsed on first read and cached, so later changes to CreationTimeStr are not
                // seen. DateTime.Parse throws on null or unreadable text.
                if (!_creationTime.HasValue)
                {
                    _creationTime = DateTime.Parse(CreationTimeStr);
                }
                return _creationTime.Value;
            }
        }
    }

    public class FacebookRequestResult
    {
        [Json.JsonAttribute("request")]
        public long RequestId;

        [Json.JsonAttribute("to")]
        public List<long> Recipients;

        [Json.JsonAttribute("cancelled")]
        public bool IsCancelled;
    }
}
