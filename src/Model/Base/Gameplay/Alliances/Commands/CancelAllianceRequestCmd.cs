/*
 * Withdraws the user's own request to join an alliance. PreEdit removes the request locally, keyed
 * by AllianceId, before the server answers. Undo puts the stored request back.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class CancelAllianceRequestCmd : UserEditCmd<long, Void>
    {
        /// <summary>
        /// The whole request is kept so that Undo can restore exactly the entry that was removed.
        /// </summary>
        private readonly UserAllianceRequest _request;

        public CancelAllianceRequestCmd(UserAllianceRequest request)
        {
            EventCategory = EventCategory.Alliance;
            _request = request;
            Init("Alliance.CancelRequest", request.AllianceId);
        }

        protected override void PreEdit(UserEditContext user, long input)
        {
            user.Alliance.RemoveUserRequest(_request.AllianceId);
        }

        protected override bool Undo(UserEditContext user, long input)
        {
            user.Alliance.AddUserRequest(_request);

            return false;
        }
    }
}
