/*
 * Sends the full list of member ids allowed to return tower troops from slots, routed to the
 * user's alliance segment. Once the server confirms, that same list is assigned as the local list.
 */
using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class SetMembersPermittedToReturnTowerTroopsFromSlots : AllianceCmd<List<long>>
    {
        private readonly List<long> _membersIds;

        public SetMembersPermittedToReturnTowerTroopsFromSlots(List<long> membersIds)
        {
            _membersIds = membersIds;

            // The segment id is read once here, when the command is built, not when it runs.
            using (UserReadContext u = AppModel.ReadUserOrUseCurrent())
            {
                Init("SetMembersPermittedToReturnTowerTroopsFromSlots", membersIds).SetSegment(u.Alliance.SegmentId);
            }
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots = _membersIds;
            }
        }
    }
}
