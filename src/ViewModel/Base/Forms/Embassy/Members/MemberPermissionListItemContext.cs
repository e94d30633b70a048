/*
 * Extends the member row with one toggleable permission flag that the view can edit locally. Set
 * fills the base row, seeds the flag and records the member's id. The checker is hidden on the
 * Leader's row.
 */
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
    public class MemberPermissionListItemContext : AllianceMembersListItemContext
    {
        #region Constructor

        public MemberPermissionListItemContext() { }

        #endregion

        #region Properties

        public long MemberId;

        public readonly BoolProperty PermissiontSet = new BoolProperty();
        public readonly BoolProperty ShowPermissionChecker = new BoolProperty();

        public bool HasPermission
        {
            get { return PermissiontSet.Value; }
        }

        #endregion

        #region Set

        /// <summary>
        /// Base Set returns this same instance, so the cast gives back this object typed as the
        /// subclass.
        /// </summary>
        public virtual MemberPermissionListItemContext Set(UserReadContext user, AllianceMember member, long allianceId, bool hasReturnAttackPermission)
        {
            var baseResult = base.Set(user, member, allianceId);
            PermissiontSet.Set(hasReturnAttackPermission);
            // The Leader's row gets no checkbox.
            ShowPermissionChecker.Set(member.RankId != AllianceMemberRankId.Leader);
            MemberId = member.UserId;
            return baseResult as MemberPermissionListItemContext;
        }

        #endregion

        #region OnCheckClick

        /// <summary>
        /// Flips only the local flag. HasPermission reads the current value.
        /// </summary>
        public void OnCheckClick()
        {
            PermissiontSet.Set(!PermissiontSet.Value);
        }

        #endregion
    }
}
