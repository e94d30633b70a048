/*
 * Loads the radar locations and, when present, the player's own locations as one asynchronous
 * command. Execute reports starting and moves the work to the thread pool, where radar locations,
 * then any missing alliance notes, then own locations are fetched by sync-mode commands chained
 * through IfOk/IfError callbacks. Each path ends in exactly one OnOk or OnError, each followed by
 * OnFinished; GetOwnLoactions returns true when it has taken over that final notification.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Map.Commands
{
    public class GetLocationsCmd : WrapperCmd<GetLocationsCmd.Output>
    {
        public class Output
        {
            public IEnumerable<LocationNote> Locations { get; set; }
            /// <summary>
            /// Filled only when the user occupies at least one listed location that is not an
            /// expired mine; otherwise left null.
            /// </summary>
            public IEnumerable<Location> OwnLocations { get; set; }
        }

        public GetLocationsCmd()
            : base("GetLocationsCmd")
        {
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            // Start runs on a pool thread, so all later notifier calls come from there rather than
            // from the caller's thread.
            ThreadPool.QueueUserWorkItem(Start);
        }

        private void Start(object o)
        {
            var cmd = new GetRadarLocationsCmd();
            cmd.SwitchNotifierToSyncMode().IfOk(allCmd =>
            {
                Dto = new Output
                {
                    Locations = ((GetRadarLocationsCmd)allCmd).Response.Value.LocationNotes,
                };
                var userNotes = ((GetRadarLocationsCmd)allCmd).Response.Value.UserNotes;
                // Only alliances not yet in AppModel.AllianceNotes are requested; missing user
                // notes give an empty list and skip the alliance request.
                var allianceIds = userNotes != null ? userNotes.Where(u => u.AllianceId != null && !AppModel.AllianceNotes.Contains(u.AllianceId.Value)).Select(u => u.AllianceId.Value).ToList() : new List<long>();
                if (allianceIds.Count > 0)
                {
                    var notesCmd = new AllianceGetNotesCmd(allianceIds, syncMode: true);
                    notesCmd.SwitchNotifierToSyncMode().IfOk(_ =>
                    {
                        // True means the own-locations request now owns the final notification, so
                        // returning here avoids finishing twice.
                        if (GetOwnLoactions(Dto.Locations)) { return; }
                        OnOk();
                    }).IfError(allianceNotesCmd =>
                    {
                        OnError(allianceNotesCmd.Response.FaultDto);
                    }).Execute();
                }
                else
                {
                    if (GetOwnLoactions(Dto.Locations)) { return; }
                    OnOk();
                }
            }).IfError(allCmd =>
            {
                OnError(allCmd.Response.FaultDto);
            }).Execute();
        }

        private void OnOk()
        {
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        private void OnError(Network.GameServer.Dto.FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        private bool GetOwnLoactions(IEnumerable<LocationNote> locationNotes)
        {
            List<long> ids = null;
            foreach (var note in locationNotes)
            {
                if (note.OccupantUserId == AppModel.UserId && note.OccupantUserId != null)
                {
                    if (note.IsMine)
                    {
                        // A mine expires TimeToLiveDays after TimeFound; with 3 days, it is
                        // skipped once server time passes that point and is not requested as
                        // owned.
                        var ttl = note.MineInfo.TimeFound.AddDays(note.MineInfo.TimeToLiveDays);
                        if (AppModel.ServerTime.UtcNow > ttl) { continue; }
                    }
                    if (ids == null) { ids = new List<long>(); }
                    ids.Add(note.Id);
                }
            }
            // False tells the caller to finish on its own.
            if (ids == null || ids.Count == 0) { return false; }
            var cmd = new GetOwnLocationsCmd(ids);
            cmd.SwitchNotifierToSyncMode().IfOk(ownCmd =>
            {
                using (var user = AppModel.ReadUser())
                {
                    // Reads the user's cached locations after the request succeeds, not the
                    // response itself.
                    Dto.OwnLocations = user.Locations.CachedLocations;
                }
                OnOk();
            }).IfError(ownCmd =>
            {
                OnError(ownCmd.FaultDto);
            }).Execute();
            return true;
        }
    }
}
