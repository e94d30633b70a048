/*
 * Fetches user notes from every cluster that has social ids listed, running one UserGetNotesCmd
 * per such cluster and gathering the results into one Output keyed by cluster id. Execute first
 * builds every subcommand and attaches its callbacks, then starts them all. The callbacks share
 * output, FaultDto and _commands under _syncObject. The subcommand whose finish empties _commands
 * calls FinishCommand, which publishes the output and reports OnOk, or OnError if any subcommand
 * failed, and then OnFinished.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.HttpServer;
using Assets.Model.Base.Gameplay.Users.Data;

namespace Assets.Model.Base.Gameplay.Users.Notes
{
    /// <summary>
    ///     Получение анонимных данных пользователей из всех кластеров, в которых
    ///     они зарегистрированы.
    /// </summary>
    public class UserGetNotesFromClustersCmd : WrapperCmd<UserGetNotesFromClustersCmd.Output>
    {
        /// <summary>
        /// Holds one entry per cluster whose response carried a non-null notes list; clusters that
        /// failed or returned no notes have no key.
        /// </summary>
        public class Output
        {
            /// <summary>
            /// Filled with Add, so each cluster id can be stored only once.
            /// </summary>
            public readonly Dictionary<int, List<UserNote>> UserNotes = new Dictionary<int, List<UserNote>>();
        }
        
        /// <summary>
        /// Lock shared by the IfOk, IfError and IfFinished callbacks so their updates to output,
        /// FaultDto and _commands do not interleave.
        /// </summary>
        private readonly object _syncObject = new object();
        /// <summary>
        /// The caller's dictionary is kept by reference; ids listed for clusters that GetClusters
        /// does not return are never requested.
        /// </summary>
        private readonly Dictionary<int, List<string>> _clusterToUsersSocialIds;
        private List<IHttpCmd> _commands; // Команды на получение аккаунтов, выполняющиеся параллельно.
        private bool _allowErrorPopup = true;

        /// <summary>
        /// Получить от пользователя <see cref="UserNote"/>ы всех найденных 
        /// при помощи команды <see cref="UserGetByIdentityCmd"/> аккаунтов (найденных по социальному id) 
        /// из всех кластеров.
        /// </summary>
        /// <param name="clusterToUsersSocialIds"></param>
        public UserGetNotesFromClustersCmd(Dictionary<int, List<string>> clusterToUsersSocialIds)
            : base("UserGetNotesFromClusters")
        {
            _clusterToUsersSocialIds = clusterToUsersSocialIds;
        }
        /// <summary>
        /// Отключить вывод сообщения об ошибке
        /// </summary>
        /// <returns></returns>
        public WrapperCmd<Output> DisableErrorPopup()
        {
            // Only takes effect for subcommands created afterwards in Execute, so it must be
            // called before Execute.
            _allowErrorPopup = false;
            return this;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            // A null or empty map, or one whose lists are all null or empty, reports OK without
            // setting Dto and without asking for clusters.
            if (IsEmpty(_clusterToUsersSocialIds))
            {
                Notifier.OnOk();
                Notifier.OnFinished();
                return;
            }
            var output = new Output();
            _commands = new List<IHttpCmd>();
            var clusters = AppModel.Auth.GetClusters();
            // With no cluster list nothing is requested, and the error is reported with FaultDto
            // left unset.
            if (clusters == null)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }
            var currentClusterId = AppModel.Auth.GetCurrentClusterId();
            foreach(var cluster in clusters)
            {
                // Separate copy of the loop variable, so each IfOk callback records the notes
                // under its own cluster's id.
                var currentCluster = cluster;
                // False whenever there is no current cluster id; the flag is passed to the
                // subcommand.
                var isCurrentCluster = currentClusterId.HasValue && currentClusterId.Value == cluster.Id;
                List<string> userSocialIds;

                _clusterToUsersSocialIds.TryGetValue(cluster.Id, out userSocialIds);

                // A cluster missing from the map or with an empty id list gets no subcommand.
                if (userSocialIds == null || userSocialIds.Count == 0)
                {
                    continue;
                }

                var command = new UserGetNotesCmd(userSocialIds, isCurrentCluster);
                if(!_allowErrorPopup)
                {
                    command.DisableErrorPopup();
                }
                command
                    .SetCluster(cluster)
                    .IfOk(cmd =>
                        {
                            // Reads the response through the captured command rather than the
                            // callback argument.
                            var dto = command.Response.Dto;
                            if (dto == null || dto.Notes == null)
                            {
                                return;
                            }

                            lock (_syncObject)
                            {
                                output.UserNotes.Add(currentCluster.Id, dto.Notes);
                            }
                        })
                    .IfError(cmd =>
                        {
                            lock (_syncObject)
                            {
                                // Only the first fault is kept; later errors from other clusters
                                // are dropped.
                                if (FaultDto == null)
                                {
                                    FaultDto = cmd.Response.FaultDto;
                                }
                            }
                        })
                    .IfFinished(cmd =>
                        {
                            lock (_syncObject)
                            {
                                // Removing and testing the count under the same lock means exactly
                                // one callback sees zero and finishes the wrapper.
                                _commands.Remove(cmd);

                                if (_commands.Count != 0)
                                {
                                    return;
                                }
                            }

                            // Runs outside the lock, after the last subcommand has finished.
                            FinishCommand(output);
                        });
                _commands.Add(command);
            }
            // When no cluster had ids to request, the command finishes at once with an empty
            // output.
            if (_commands.Count == 0)
            {
                FinishCommand(output);
                return;
            }
            // All subcommands are registered before any is started, so a subcommand that finishes
            // immediately cannot bring the count to zero early. The loop runs over a copy because
            // IfFinished removes entries from _commands.
            foreach (var cmd in _commands.ToList())
            {
                cmd.Execute();
            }
        }

        private void FinishCommand(Output output)
        {
            // Dto is set even on error and then holds the notes of the clusters that succeeded.
            Dto = output;

            if (FaultDto == null)
            {
                Notifier.OnOk();
            }
            else
            {
                Notifier.OnError();
            }

            Notifier.OnFinished();
        }

        /// <summary>
        /// For example, {1: [], 2: null} counts as empty, while {1: ["a"]} does not.
        /// </summary>
        private static bool IsEmpty(Dictionary<int, List<string>> clusterToUserSocialIds)
        {
            if (clusterToUserSocialIds == null || clusterToUserSocialIds.Count == 0)
            {
                return true;
            }

            return clusterToUserSocialIds.Values.All(ids => ids == null || ids.Count == 0);
        }
    }
}
