/*
 * Command that sends a battle report id to the server as "ProcessBattleReportFinish" and expects
 * no output.
 */
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Gameplay.Battle
{
    public class LogBattleReportFinishCmd : UserEditCmd<long, Void>
    {
        public LogBattleReportFinishCmd(long reportId)
        {
            Init("ProcessBattleReportFinish", reportId);
        }

        /// <summary>
        /// The empty override means a fault returned for this call is dropped here.
        /// </summary>
        protected override void HandleError(FaultDto faultDto)
        {
        }
    }
}
