using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.SocialInteraction.Facebook.Commands;
using GetFacebookUsersCmd = Assets.Model.Base.Common.SocialInteraction.Facebook.Commands.GetFacebookUsersCmd;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Misc;
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
    public class FacebookNotes
    {
        [Json.JsonAttribute("data")]
        public List<FacebookNote> Data;
    }

    /// <summary>
    /// One Facebook user's note. Id is both the note key and FacebookId, and SocialIds holds one
    /// social id per cluster.
    /// </summary>
    public class FacebookNote : INote<long>
    {
        [Json.JsonAttribute("name")]
        public string Name;

        [JsonAttribute("id")]
        public long Id { get; set; }

        public string PortraitUrl, SmallPortraitUrl, SmallPortraitId;

        public bool FacebookSigned;

        [JsonSkip]
        public long FacebookId
        {
            get { return Id; }
        }

        [JsonSkip]
        public Dictionary<int, string> SocialIds;

        [JsonSkip]
        public string SocialId
        {
            // Gives null when no social ids were loaded, when there is no current cluster, or when
            // the current cluster has no entry. A note therefore matches a social id only within
            // the active cluster.
            get
            {
                if (SocialIds == null)
                {
                    return null;
                }

                var clusterId = AppModel.Auth.GetCurrentClusterId();
                if (!clusterId.HasValue)
                {
                    return null;
                }

                string value;
                SocialIds.TryGetValue(clusterId.Value, out value);
                return value;
            }
        }

        /// <summary>
        /// The note as a pre-rendered user card keys it: its JSON.
        /// </summary>
        public string SerializeForPreRender()
        {
            return this.ToJsonStr();
        }

        /// <summary>
        /// The note's portrait as a pre-rendered user card keys it: the portrait members' JSON.
        /// </summary>
        public string SerializeForPreRenderPortrait()
        {
            // The three portrait members are written in a fixed order. Reordering them changes the
            // key for every stored card.
            return new[] { PortraitUrl, SmallPortraitUrl, SmallPortraitId }.ToJsonStr();
        }
    }

    public class FacebookNoteManager : NoteManager<long, FacebookNote>
    {
        public FacebookNote GetBySocialId(string socialId)
        {
            if(string.IsNullOrEmpty(socialId))
            {
                return null;
            }
            // The Notes lock is held during the scan, the same lock Update(ICollection) takes
            // while replacing SocialIds.
            lock(Notes)
            {
                return
                    Notes.Values.FirstOrDefault(note => note.SocialId != null && note.SocialId.Equals(socialId));
            }
        }

        public void Update(FacebookAccountInfo info)
        {
            if(info == null)
            {
                return;
            }
            //update current user
            var note = new FacebookNote();
            note.Id = info.Id;
            note.Name = info.Name;
            base.Update(note);

            //update users that made request for current user
            if (info.Requests != null && info.Requests.Data != null)
            {
                // Only senders not yet held are added. Known users, including the current user
                // just stored, are left as they are.
                var requestNotes =
                    info.Requests.Data.Where(request => request.From != null && !Contains(request.From.Id)).
                    Select(request => request.From);
                foreach (var reqNote in requestNotes)
                {
                    base.Update(reqNote);
                }
            }
        }
        public void Update(ICollection<GetFacebookUsersCmd.NoteInfo> infos)
        {
            if(infos == null || infos.Count == 0)
            {
                return;
            }
            lock(Notes)
            {
                // An empty store has no notes to attach social ids to.
                if(Notes.Count == 0)
                {
                    return;
                }
                foreach (var info in infos)
                {
                    FacebookNote note;
                    // Infos for ids that are not stored are ignored. This call never creates
                    // notes.
                    Notes.TryGetValue(info.FacebookId, out note);
                    if(note == null)
                    {
                        continue;
                    }
                    // Replaces the whole map rather than merging. Two users with the same Cluster
                    // make ToDictionary throw.
                    note.SocialIds =
                        info.Users.ToDictionary(u => u.Cluster, u => AuthManager.CreateSocialId(u.SocialId));
                }
            }
        }
    }
}
