/*
 * Expels a member by sending their user id. Once the server confirms, that member is removed from
 * the local membership list.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class RemoveFromAllianceCmd : AllianceCmd<long>
    {
        private readonly AllianceMember _member;

        public RemoveFromAllianceCmd(AllianceMember member)
        {
            _member = member;
            Init("Alliance.RemoveFromAlliance", member.UserId);
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Membership.RemoveMember(_member);
            }
        }
    }
}
