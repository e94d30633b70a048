/*
 * Runs a message command and, once it succeeds, fetches missing notes for the users, alliances and
 * locations the user knows before reporting success. Subclasses supply the command and report
 * whether a cached result allows skipping it. The Notifier sees OnStarting, then OnOk or OnError,
 * then OnFinished. FaultDto holds the reported error.
 */
using System.Linq;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Messages.Commands
{
    public abstract class BaseMessageWrapperCmd<TIn> : WrapperCmd
    {
        protected BaseMessageWrapperCmd(string commandName) : base(commandName)
        {
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            // A cached result finishes at once, without running the command or fetching notes.
            if (ResultCached())
            {
                OnOk();
                return;
            }

            CreateCommand().SwitchNotifierToSyncMode().IfOk(cmd =>
            {
                // When a notes fetch was started, completion is left to OnFinished, which that
                // fetch calls when done.
                if (TryGetNotes())
                {
                    return;
                }

                OnOk();
            }).IfError(cmd =>
            {
                OnError(cmd.Response.FaultDto);
            }).Execute();
        }

        protected bool TryGetNotes()
        {
            using (UserReadContext user = AppModel.ReadUser())
            {
                // An id counts as unknown when its notes cache lacks it. If all three lists are
                // empty, no fetch is made.
                var unknownUserIds = user.KnownUsers.GetKnownUserIds().Where(userId => !AppModel.UserNotes.Contains(userId)).ToList();
                var unknownAllianceIds = user.KnownUsers.GetKnownAllianceIds().Where(allianceId => !AppModel.AllianceNotes.Contains(allianceId)).ToList();
                var unknownLocationIds = user.KnownUsers.GetKnownLocationIds().Where(towerId => !AppModel.LocationNotes.Contains(towerId)).ToList();
                if (unknownUserIds.Count <= 0 && unknownAllianceIds.Count <= 0 && unknownLocationIds.Count <= 0)
                {
                    return false;
                }

                var cmd = new GetNotesCmd(unknownUserIds, unknownAllianceIds, unknownLocationIds, true, true, true);

                cmd.SwitchNotifierToSyncMode().IfError(c =>
                {
                    // Keeps only the first fault, which OnFinished then reports as an error.
                    if (FaultDto == null) FaultDto = c.Response.FaultDto;
                }).IfFinished(OnFinished).Execute();
                return true;
            }
        }

        protected abstract MessageCmd<TIn> CreateCommand();

        protected abstract bool ResultCached();

        protected void OnFinished()
        {
            if (FaultDto == null)
            {
                OnOk();
            }
            else
            {
                OnError(FaultDto);
            }
        }

        protected void OnOk()
        {
            // Both outcomes end with Notifier.OnFinished as the final call.
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        protected void OnError(Network.GameServer.Dto.FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }
    }
}
