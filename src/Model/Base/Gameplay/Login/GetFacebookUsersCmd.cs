/*
 * Refreshes the cached Facebook friend notes by chaining three server calls that end once with OK
 * or error. RealGetFacebookUsersCmd maps Facebook ids to game social ids, which seed _infos.
 * UserGetNotesFromClustersCmd then tells which clusters each of those users is in, and
 * AllianceGetNotesCmd fetches notes for friends' alliances not yet known. A stage with nothing to
 * do returns false and its caller finishes directly, so the chain can end after any stage. All
 * sub-commands run in sync notifier mode, and an error ends the whole chain with that fault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.SocialInteraction.Facebook;
using Assets.Model.Base.Gameplay.Alliances.Notes;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public class GetFacebookUsersCmd : WrapperCmd
    {
        #region BaseRegion
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public GetFacebookUsersCmd(List<long> fbUsers) : base("GetSocialIdsForFacebookIds")
        {
            _fbUsers = fbUsers;
            // Keys are "um" plus the social id, compared case-insensitively, so a note whose
            // SocialId differs only in case still matches.
            _infos = new Dictionary<string, NoteInfo>(StringComparer.OrdinalIgnoreCase);
        }
        #endregion
        public override void Execute()
        {
            Notifier.OnStarting();
            new RealGetFacebookUsersCmd(_fbUsers).SwitchNotifierToSyncMode()
                                     .IfOk(cmd => OnRealGetFacbookUsersCmdOk((RealGetFacebookUsersCmd)cmd))
                                     .IfError(cmd=> OnError(((IAuthCmd)cmd).Response.FaultDto))
                                     .Execute();
        }

        /// <summary>
        /// Skips the fetch and returns false when the app is not active or no ids were mapped; the
        /// caller then finishes OK with the ids collected so far.
        /// </summary>
        private bool GetUserNotes()
        {
            if (!AppModel.IsActive) //platform specific problems
                return false;

            if (_infos.Count <= 0)
                return false;

            List<string> socialIds = _infos.Values.Select(n => n.SocialId).ToList();
            new UserGetNotesFromClustersCmd(socialIds)
              .SwitchNotifierToSyncMode()
              .IfOk(OnGetUserNotesOk)
              .IfError(cmd => OnError(cmd.FaultDto))
              .Execute();
            return true;
        }

        /// <summary>
        /// Uses AppModel's friend list and user notes, not _infos. It requests only alliances of
        /// friends whose user note has an AllianceId not already in AllianceNotes; two friends in
        /// one alliance add that id twice.
        /// </summary>
        private bool GetAllianceNotes()
        {
            List<long> alliances = new List<long>();
            if (AppModel.Social.Facebook.Friends != null)
            {
                foreach (FacebookNote fnote in AppModel.Social.Facebook.Friends)
                {
                    UserNote unote = AppModel.UserNotes.GetBySocialId(fnote.SocialId);
                    if (unote == null || !unote.AllianceId.HasValue)
                        continue;

                    if (!AppModel.AllianceNotes.Contains(unote.AllianceId.Value))
                        alliances.Add(unote.AllianceId.Value);

                }
            }

            if (alliances.Count == 0)
                return false;

            new AllianceGetNotesCmd(alliances, true)
              .SwitchNotifierToSyncMode()
              .IfOk(cmd => OnOk())
              .IfError(cmd => OnError(cmd.Response.FaultDto))
              .Execute();
            return true;
        }

        private void OnRealGetFacbookUsersCmdOk(RealGetFacebookUsersCmd cmd)
        {
            RealGetFacebookUsersCmd.Output output = cmd.Response.Dto;
            if ( output != null && output.FacebookIdToSocialId != null)
            {
                foreach (var pair in output.FacebookIdToSocialId)
                {
                    // Facebook id 123 mapped to game id 45 gives key "um45" and NoteInfo(123,
                    // "um45"); Add throws if two Facebook ids map to the same game id.
                    string id = string.Format("um{0}", pair.Value);
                    _infos.Add(id, new NoteInfo(pair.Key, id));
                }
                if (GetUserNotes())
                    return;
            }
            // Reached when the response had no mapping or GetUserNotes returned false; the
            // Facebook notes are then updated with whatever _infos holds.
            OnOk();

        }

        private void OnGetUserNotesOk(WrapperCmd<UserGetNotesFromClustersCmd.Output> cmd)
        {
            // UserNotes is keyed by cluster id. Notes whose SocialId is not in _infos are ignored,
            // and a user found in several clusters collects each cluster id.
            foreach (var pair in cmd.Dto.UserNotes)
            {
                int clusterId = pair.Key;
                List<UserNote> notes = pair.Value;
                foreach (var note in notes)
                {
                    NoteInfo info;
                    if (!_infos.TryGetValue(note.SocialId, out info))
                        continue;

                    info.Clusters.Add(clusterId);
                }
            }

            if (GetAllianceNotes())
                return;

            OnOk();
        }

        private void OnOk( IGameCmd cmd)
        {
            OnOk();
        }
        private void OnError(IGameCmd cmd)
        {
            OnError(cmd.Response.FaultDto);
        }

        private void OnError(FaultDto dto)
        {
            FaultDto = dto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        /// <summary>
        /// The only success exit: it pushes every collected NoteInfo into the Facebook notes before
        /// notifying.
        /// </summary>
        private void OnOk()
        {
            Log.Info("Facebook friends updated");

            AppModel.Social.Facebook.Notes.Update(_infos.Values);

            Notifier.OnOk();
            Notifier.OnFinished();
        }

        public class NoteInfo
        {
            public readonly long FacebookId;
            public readonly string SocialId;
            public readonly List<int> Clusters;

            public NoteInfo(long facebookId, string socialId)
            {
                FacebookId = facebookId;
                SocialId = socialId;
                Clusters = new List<int>();
            }
        }

        //We can't reference this cmd directly due to this cmd is somewhere in Model
        public class RealGetFacebookUsersCmd : AuthCmd<RealGetFacebookUsersCmd.Input, RealGetFacebookUsersCmd.Output>
        {
            /// <summary>
            /// fbUsers is copied into an array when the command is built, so later changes to the
            /// list are not sent.
            /// </summary>
            public RealGetFacebookUsersCmd(List<long> fbUsers)
            {
                Input input = new Input
                {
                    AppId = BuildSettings.ApplicationId,
                    FacebookIds = fbUsers.ToArray()
                };
                Init("GetSocialIdsForFacebookIds", input);
            }

            /// <summary>
            /// Left empty; the outer command reads Response.Dto itself in its IfOk handler.
            /// </summary>
            protected override void OnOk()
            {
            }

            public class Input
            {
                [Json.Json("a")] public int AppId;
                [Json.Json("f")] public long[] FacebookIds;
            }

            public class Output
            {
                [Json.Json("f")] public Dictionary<long /*Facebook user id*/, long /*Game user id*/> FacebookIdToSocialId;
            }
        }

        private readonly List<long> _fbUsers;
        private readonly Dictionary<string, NoteInfo> _infos;
    }
}
