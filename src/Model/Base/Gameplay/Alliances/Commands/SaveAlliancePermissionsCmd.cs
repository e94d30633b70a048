/*
 * Sends a dictionary of permission values by rank. After success, the same dictionary object is
 * passed to the local alliance permissions.
 */
using System.Collections.Generic;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class SaveAlliancePermissionsCmd : AllianceCmd<SaveAlliancePermissionsCmd.Input>
    {
        private readonly Input _input;

        public SaveAlliancePermissionsCmd(Dictionary<int, int> permissions)
        {
            // The input is kept in _input so that OnOkPartial applies exactly what was sent.
            Init("Alliance.SavePermissions", _input = new Input { PermissionByRank = permissions });
        }

        protected override void OnOkPartial()
        {
            using (var user = AppModel.EditUser())
            {
                user.Alliance.Permissions.SetPermissions(_input.PermissionByRank);
            }
        }

        public class Input
        {
            [Json("p")]
            public Dictionary<int, int> PermissionByRank;
        }
    }
}
