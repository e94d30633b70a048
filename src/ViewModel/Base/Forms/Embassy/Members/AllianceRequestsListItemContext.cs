/*
 * Backs one row of the join-request list, showing the applicant's note and offering accept and
 * decline. Set stores the request and looks up the applicant's user note by the request's user id.
 * HasPermissions tells the view whether the viewer is a Leader or Deputy. Accept and Decline each
 * run a command for the stored request without waiting on its result.
 */
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Commands;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base;

namespace Assets.ViewModel.Base.Forms.Embassy.Members
{
    public class AllianceRequestsListItemContext : SimpleContext
    {
        #region Constructor

        public AllianceRequestsListItemContext() { }

        #endregion

        #region Properties

        private UserNote _userNote;
        private AllianceRequest _request;

        public readonly Controls.UserNoteContext User = new Controls.UserNoteContext();
        public readonly BoolProperty HasPermissions = new BoolProperty();

        /// <summary>
        /// Nothing in this class raises this event. It is subscribed to by AllianceRequestsContext.
        /// </summary>
        public EventNoExcept OnChange = new EventNoExcept();

        #endregion

        #region Set

        public AllianceRequestsListItemContext Set(UserReadContext user, AllianceRequest request)
        {
            _request = request;
            _userNote = AppModel.UserNotes[_request.UserId];
            User.Set(_userNote);
            // With no rank the flag is left as it was, not set to false.
            if (user.Alliance.UserRankId != null)
                HasPermissions.Set(user.Alliance.UserRankId == AllianceMemberRankId.Leader ||
                                   user.Alliance.UserRankId == AllianceMemberRankId.Deputy);
            return this;
        }

        #endregion

        #region OnDecline

        public void OnDecline()
        {
            var cmd = new DeclineAllianceRequestCmd(_request);
            cmd.Execute();
        }

        #endregion

        #region OnAccept

        public void OnAccept()
        {
            var cmd = new AcceptAllianceRequestCmd(_request);
            cmd.Execute();
        }

        #endregion
    }
}
