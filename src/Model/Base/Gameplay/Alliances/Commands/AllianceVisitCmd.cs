/*
 * Visits an alliance by id in up to three server round trips, reporting the outcome through a
 * single Notifier lifecycle. Execute first needs the alliance's note, because its SegmentId routes
 * the visit request; if the note is not cached, it is fetched with AllianceGetNotesCmd.
 * VisitAlliance then runs the inner RealAllianceVisitCmd, stores its response in Dto and merges
 * the game data into the alliance notes. TryGetNotes then loads any user, alliance or tower notes
 * that the visit data refers to but the model lacks. Each path ends in OnOk or OnError, and both
 * of these close the notifier with OnFinished.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Alliances.Commands
{
    public class AllianceVisitCmd : WrapperCmd<AllianceVisitCmd.Output>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly long _allianceId;

        public AllianceVisitCmd(long allianceId) : base("VisitAlliance")
        {
            _allianceId = allianceId;
        }

        public override void Execute()
        {
            // Starting is signalled once here. The matching OnFinished comes from OnOk or OnError
            // at the end of whichever asynchronous path follows.
            Notifier.OnStarting();

            AllianceNote note = AppModel.AllianceNotes[_allianceId];
            if (note != null)
            {
                VisitAlliance(note);
            }
            else
            {
                // When the note is missing, only this alliance's note is requested first. The
                // callbacks below read the result from the cache, not from the command's response.
                var getNotesCmdOperation = new AllianceGetNotesCmd(new List<long> { _allianceId }, true);
                getNotesCmdOperation
                    .IfOk(cmd =>
                        {
                            // The cache is read again after the fetch. If the note is still
                            // absent, the visit is abandoned with an error that carries no
                            // FaultDto.
                            AllianceNote noteFromServer = AppModel.AllianceNotes[_allianceId];
                            if (noteFromServer != null)
                            {
                                VisitAlliance(noteFromServer);
                            }
                            else
                            {
                                Log.Error("AllianceVisitCmd: AllianceNote not loaded from server. Visit command canceled");
                                OnError(null);
                            }
                        })
                    .IfError(cmd => OnError(cmd.Response.FaultDto))
                    .Execute();
            }
        }

        /// <summary>
        /// Sends the visit request to the note's segment. On success, the response becomes this
        /// wrapper's Dto before the alliance notes are updated, so Dto is already set when OnOk
        /// fires.
        /// </summary>
        private void VisitAlliance(AllianceNote note)
        {
            var allianceCmd = new RealAllianceVisitCmd(_allianceId, note.SegmentId);
            allianceCmd
                .SwitchNotifierToSyncMode()
                .IfOk(cmd =>
                    {
                        var visitCmd = (RealAllianceVisitCmd)cmd;

                        Dto = visitCmd.Response.Dto;
                        AppModel.AllianceNotes.UpdateFromVisitData(Dto.AllianceId, Dto.GameData);

                        // TryGetNotes returns true when it has started a follow-up fetch whose own
                        // callbacks call OnOk or OnError. Completion is reported here only when
                        // nothing was missing.
                        if (!TryGetNotes(visitCmd))
                        {
                            OnOk();
                        }
                    })
                .IfError(cmd => OnError(cmd.Response.FaultDto))
                .Execute();
        }

        /// <summary>
        /// Collects the ids referenced by the visit data whose notes are not cached yet. For
        /// example, known users {1, 2, 3} with notes cached for 1 and 3 give a missing list of {2}.
        /// If all three missing lists are empty, it returns false and sends no request. Otherwise
        /// it starts GetNotesCmd and returns true, leaving completion to that command's callbacks.
        /// </summary>
        private bool TryGetNotes(RealAllianceVisitCmd allianceCmd)
        {
            Output output = allianceCmd.Response.Dto;

            List<long> knownUsersDesired = output.GameData.GetKnownUserIds();
            List<long> knownUsersMissing = knownUsersDesired.Where(userId => !AppModel.UserNotes.Contains(userId)).ToList();
            List<long> knownAlliancesDesired = output.GameData.KnownAllianceData.GetKnownAllianceIds();
            List<long> knownAlliancesMissing = knownAlliancesDesired.Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();
            List<long> knownTowersDesired = output.GameData.TowerData.GetKnownTowerIds();
            List<long> knownTowersMissing = knownTowersDesired.Where(towerId => !AppModel.LocationNotes.Contains(towerId)).ToList();

            if (knownUsersMissing.Count <= 0 && knownAlliancesMissing.Count <= 0 && knownTowersMissing.Count <= 0)
            {
                return false;
            }

            bool modifyIfHasNoDetails = true;
            var operation = new GetNotesCmd(knownUsersMissing, knownAlliancesMissing, knownTowersMissing, true, modifyIfHasNoDetails, true);
            operation
                .SwitchNotifierToSyncMode()
                .IfOk(cmd => OnOk())
                .IfError(cmd => OnError(cmd.Response.FaultDto))
                .Execute();

            return true;
        }

        /// <summary>
        /// Ends the lifecycle begun in Execute: first OnOk, then OnFinished.
        /// </summary>
        private void OnOk()
        {
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        /// <summary>
        /// Stores the fault, which is null when the note could not be loaded, then ends the
        /// lifecycle with OnError and OnFinished.
        /// </summary>
        private void OnError(FaultDto dto)
        {
            FaultDto = dto;

            Notifier.OnError();
            Notifier.OnFinished();
        }

        /// <summary>
        /// Visit response. Field names may change, but the single-letter Json keys must match what
        /// the server sends.
        /// </summary>
        public class Output
        {
            [Json("i")]
            public long AllianceId;

            [Json("n")]
            public string Name;

            [Json("p")]
            public int RatingLevelPos;

            [Json("v")]
            public double RatingValue;

            [Json("d")]
            public AllianceGameData GameData;

            [Json("w")]
            public List<KnownAlliance> KnownAlliances;
        }

        /// <summary>
        /// Network command that performs the visit on the given segment. Its result is read by the
        /// wrapper's IfOk callback through Response.Dto, so its own OnOk does nothing.
        /// </summary>
        public class RealAllianceVisitCmd : GameCmd<long, Output>
        {
            public RealAllianceVisitCmd(long allianceId, int segmentId)
            {
                Init("VisitAlliance", allianceId).SetSegment(segmentId);
            }

            protected override void OnOk(Output result)
            {
            }
        }
    }
}
