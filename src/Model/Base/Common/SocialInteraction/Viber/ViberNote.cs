/*
 * ViberNote holds one Viber contact's name, photo and Has flag, copied from ViberContactData, plus
 * a per-cluster map of social ids. ViberNoteManager adds lookup by that social id over the notes
 * kept by its NoteManager base.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Misc;
using JetBrains.Annotations;

namespace Assets.Model.Base.Common.SocialInteraction.Viber
{
    public class ViberNote : INote<string>
    {
        public string Id { get; set; }
        
        [CanBeNull]
        public string SocialId
        {
            get
            {
                // SocialId is worked out on each read from the current cluster id; it is null when
                // there is no map, no current cluster, or no entry for that cluster.
                if (SocialIds == null)
                    return null;

                int? clusterId = AppModel.Auth.GetCurrentClusterId();
                if (!clusterId.HasValue)
                    return null;

                string socialId;
                SocialIds.TryGetValue(clusterId.Value, out socialId);
                return socialId;
            }
        }
        
        [NotNull]
        public string Name;
        
        [CanBeNull]
        public string PhotoId;

        public bool Has;

        [CanBeNull]
        public Dictionary<int, string> SocialIds;

        public ViberNote([NotNull] string id, [NotNull] ViberContactData data)
        {
            Id = id;
            Name = data.Name;
            PhotoId = data.PhotoId;
            Has = data.Has;
        }
    }
    
    public class ViberNoteManager : NoteManager<string, ViberNote>
    {
        [CanBeNull]
        public ViberNote GetBySocialId([CanBeNull] string socialId)
        {
            if (string.IsNullOrEmpty(socialId))
                return null;

            // Scans every note under a lock on Notes and returns the first match, or null for an
            // empty id or when nothing matches.
            lock (Notes)
            {
                return Notes.Values.FirstOrDefault(note => note.SocialId != null && note.SocialId.Equals(socialId));
            }
        }
    }
}
