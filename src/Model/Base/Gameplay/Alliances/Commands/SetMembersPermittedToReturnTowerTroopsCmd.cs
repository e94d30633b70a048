/*
 * Sends the full list of member ids allowed to return tower troops, routed to the user's alliance
 * segment. On success, the local list is replaced with that same list object.
 */
using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class SetMembersPermittedToReturnTowerTroopsCmd : AllianceCmd<List<long>>
    {
        private readonly List<long> _membersIds;

        public SetMembersPermittedToReturnTowerTroopsCmd(List<long> membersIds)
        {
            _membersIds = membersIds;

            // The read context is needed only to get the alliance segment when the command is
            // built.
            using (UserReadContext u = AppModel.ReadUserOrUseCurrent())
            {
                Init("SetMembersPermittedToReturnTowerTroops", membersIds).SetSegment(u.Alliance.SegmentId);
            }
        }

        protected override void OnOkPartial()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                user.Alliance.Towers.MembersPermittedToReturnTowerTroops = _membersIds;
            }
        }
    }
}
