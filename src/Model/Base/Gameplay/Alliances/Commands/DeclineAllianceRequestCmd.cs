/*
 * Declines one user's request to join the alliance by sending that user's id. The local
 * received-request entry is removed only after the server confirms, in OnOkPartial.
 */
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class DeclineAllianceRequestCmd : AllianceCmd<long>
    {
        private readonly AllianceRequest _allianceRequest;

        public DeclineAllianceRequestCmd(AllianceRequest allianceRequest)
        {
            EventCategory = EventCategory.Alliance;
            _allianceRequest = allianceRequest;
            Init("Alliance.DeclineRequest", allianceRequest.UserId);
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Membership.RemoveRequestReceived(_allianceRequest);
            }
        }
    }
}
