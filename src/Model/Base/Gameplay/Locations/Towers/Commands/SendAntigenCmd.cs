/*
 * Sends antigen from one tower location to another through the game server. The constructor
 * resolves the source tower's id and segment under a read context. On success, OnOk opens an edit
 * context, appends the server's transfer record to the source tower's history, lowers its antigen
 * by the requested amount and raises a notification.
 */
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Locations.Towers.Commands
{
    public class SendAntigenCmd : GameCmd<SendAntigenCmd.Input, SendAntigenCmd.Output>
    {
        /// <summary>
        /// Kept so OnOk subtracts exactly the amount that was requested, because Output carries
        /// only the transfer record.
        /// </summary>
        private readonly double _antigen;
        /// <summary>
        /// Held as a reference and resolved again in OnOk under an edit context, since the
        /// constructor only reads.
        /// </summary>
        private UserRef<Location> _location;

        public SendAntigenCmd(UserRef<Location> sourceLocation, long destinationId, double antigen)
        {
            _location = sourceLocation;
            _antigen = antigen;

            using (var ctx = AppModel.ReadUserOrUseCurrent())
            {
                var sourceTowerId = _location.Get(ctx).Id;
                var sourceNote = AppModel.LocationNotes[sourceTowerId];

                var cmdName = "SendAntigen";
                var input = new Input();

                input.SourceTowerId = sourceTowerId;
                input.DestinationTowerId = destinationId;
                input.Antigen = antigen;

                Init(cmdName, input).SetSegment(sourceNote.SegmentId);
            }
        }

        protected override void OnOk(Output result)
        {
            using (var ctx = AppModel.EditUser())
            {
                var sourceLocation = _location.Get(ctx);
                var towerData = sourceLocation.GameData.TowerData;
                // The history list can be null, so it is created before the first append; new
                // records go to the end.
                if (towerData.AntigenTransferHistory == null)
                {
                    towerData.AntigenTransferHistory = new System.Collections.Generic.List<AntigenTransfer>();
                }
                towerData.AntigenTransferHistory.Add(result.Transfer);
                // Example: a tower with 50 antigen that sends 20 shows 30 after success.
                towerData.Antigen -= _antigen;
                ctx.Notifications.AntigenSent();
            }
        }

        public class Input
        {
            [JsonAttribute("s")]
            public long SourceTowerId;

            [JsonAttribute("d")]
            public long DestinationTowerId;

            [JsonAttribute("a")]
            public double Antigen;
        }

        public class Output
        {
            [JsonAttribute("t")]
            public AntigenTransfer Transfer;
        }
    }
}
