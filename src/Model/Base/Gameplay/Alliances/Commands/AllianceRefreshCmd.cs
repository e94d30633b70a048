using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.HttpServer.Failover;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    /// <summary>
    /// Periodic poll with failover turned off, so a failed poll fails at once and is not retried on
    /// another server.
    /// </summary>
    public class AllianceRefreshCmd : AllianceCmd
    {
        public AllianceRefreshCmd()
        {
            EventCategory = EventCategory.None;
            SetFailover(HttpFailover.Disabled);
            Init("Alliance.Refresh");
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnError(FaultDto faultDto)
        {
            // An abort made on purpose is not an error and is not logged.
            if (!ExplicitlyAborted)
            {
                Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(),
                               GameServerConnectionStatus.ErrorsInRaw, GameServerConnectionStatus.MaxErrorsInRow);
            }
        }
    }
}
