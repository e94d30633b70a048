using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Model.Base.Gameplay.Invitation
{
    /// <summary>
    /// Invitation state of a user, replaced wholesale by Update.
    /// </summary>
    public class UserInvitationData : IUpdatable<UserInvitationData>
    {
        [JsonAttribute("a")]
        public List<SocialInvitation> AcceptedInvitations;

        [JsonAttribute("r")]
        public List<SocialInvitation> ReachedLevelInvitations;

        [JsonAttribute("i")]
        public int InvitedUserCount;

        /// <summary>
        /// Has this user just created a new account and succesfully entered the social app (do not receive
        /// an invitation bonus upon registration if false) - set to true when a user increments his level from 0 to 1 for the first time
        /// </summary>
        [JsonAttribute("e")]
        public bool EligibleForInvitationBonus;

        [JsonAttribute("l")]
        public bool InvitedByLink;

        [JsonAttribute("c")]
        public int ConstructionBlockCount;

        #region Implementation of IUpdatable<in UserInvitationData>

        /// <summary>
        /// Copies list references rather than their contents, so both objects share the same lists
        /// afterwards.
        /// </summary>
        public void Update(UserEditContext user, UserInvitationData other)
        {
            AcceptedInvitations = other.AcceptedInvitations;
            ReachedLevelInvitations = other.ReachedLevelInvitations;
            InvitedUserCount = other.InvitedUserCount;
            EligibleForInvitationBonus = other.EligibleForInvitationBonus;
            InvitedByLink = other.InvitedByLink;
            ConstructionBlockCount = other.ConstructionBlockCount;
        }

        /// <summary>
        /// Multiplies and XORs each field by 397 in turn, so the order of fields affects the
        /// result. Overflow wraps in the default unchecked context.
        /// </summary>
        public int CalcHash()
        {
            var hash = InvitedUserCount;
            hash = hash*397 ^ InvitedByLink.GetHashCode();
            hash = hash*397 ^ EligibleForInvitationBonus.GetHashCode();
            // Invitations are hashed by their fields, so identical copies give the same hash.
            hash = hash*397 ^ AcceptedInvitations.CalcHash(CalcInvitationHash);
            hash = hash*397 ^ ReachedLevelInvitations.CalcHash(CalcInvitationHash);
            hash = hash*397 ^ ConstructionBlockCount.GetHashCode();
            return hash;
        }

        private static int CalcInvitationHash(SocialInvitation invitation)
        {
            if (invitation == null) return 0;
            var hash = invitation.UserSocialId == null ? 0 : invitation.UserSocialId.GetHashCode();
            hash = hash*397 ^ invitation.UserId.GetHashCode();
            hash = hash*397 ^ (invitation.Name == null ? 0 : invitation.Name.GetHashCode());
            hash = hash*397 ^ invitation.Date.GetHashCode();
            hash = hash*397 ^ (invitation.AvatarUrl == null ? 0 : invitation.AvatarUrl.GetHashCode());
            hash = hash*397 ^ (int)invitation.SocialInvitationNetworkId;
            return hash;
        }

        #endregion
    }
}
