/*
 * Marks one alliance mission as having shown its outro for the user. The state sent is always
 * OutroShown. After the server confirms, the matching local mission entry gets the same state and
 * a change notification is queued.
 */
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class SetUserAllianceMissionStateCmd : GameCmdNoResult<SetUserAllianceMissionStateCmd.Input>
    {
        private readonly long _allianceId;
        private readonly long _missionId;

        public SetUserAllianceMissionStateCmd(long allianceId, long missionId)
        {
            _allianceId = allianceId;
            _missionId = missionId;

            Init("AllianceMission.SetUserAllianceMissionState", new Input { AllianceId = allianceId, MissionId = missionId, State = AllianceMissionState.OutroShown });
        }

        protected override void OnOk()
        {
            using (UserEditContext user = AppModel.EditUser())
            {
                // The mission is looked up by both alliance id and mission id, which were saved
                // from the constructor.
                AllianceMissionForUser userAllianceMission = user.Alliance.Missions.GetUserAllianceMission(_allianceId, _missionId);

                // If the mission is not in the local list, the server change stands, but nothing
                // local is updated or notified.
                if (userAllianceMission == null)
                {
                    return;
                }

                userAllianceMission.State = AllianceMissionState.OutroShown;
                user.Alliance.Missions.OnChanged.Enqueue();
            }
        }

        public class Input
        {
            [Json("a")]
            public long AllianceId;

            [Json("m")]
            public long MissionId;

            [Json("s")]
            public AllianceMissionState State;
        }
    }
}
