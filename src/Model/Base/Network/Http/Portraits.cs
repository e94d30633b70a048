using Assets.Model.Base.Common.SocialInteraction.Facebook;

namespace Assets.Model.Base.Network.Http
{
    /// <summary>
    /// Portraits of the player's Facebook friends, found by the friend's social id.
    /// </summary>
    public class Portraits
    {
        /// <summary>
        /// Null when no Facebook note has the social id.
        /// </summary>
        public Portrait GetFriend(string socialId)
        {
            var note = AppModel.Social.Facebook.Notes.GetBySocialId(socialId);
            return note == null ? null : new Portrait { Note = note };
        }
    }

    public class Portrait
    {
        public FacebookNote Note;

        public string PortraitUrl
        {
            get { return Note.PortraitUrl; }
        }
    }
}
