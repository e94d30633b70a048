/*
 * Command that sends a battle report id to the server as "ProcessBattleReportOpening" and expects
 * no output.
 */
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;

namespace Assets.Model.Base.Gameplay.Battle
{
    public class LogBattleReportOpeningCmd : UserEditCmd<long, Void>
    {
        public LogBattleReportOpeningCmd(long reportId)
        {
            Init("ProcessBattleReportOpening", reportId);
        }

        /// <summary>
        /// The empty override means a fault returned for this call is dropped here.
        /// </summary>
        protected override void HandleError(FaultDto faultDto)
        {
        }
    }
}
