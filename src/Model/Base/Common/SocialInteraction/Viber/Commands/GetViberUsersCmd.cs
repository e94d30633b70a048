/*
 * Builds the list of the player's Viber contacts and the game accounts behind them, using two
 * chained requests. Execute first gets the address book from the Viber server. Contacts flagged
 * Has are then sent to the auth server, which maps each Viber id to social ids per cluster. Notes
 * receive those ids, and the base command's LoadNotes takes the non-null social ids further.
 * Success, even with no matching contacts, ends in OnOk, which replaces the Viber manager's notes;
 * a failure ends in OnError, and both report through Notifier.
 */
#region using

using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Network.AuthServer;
using Assets.Model.Base.Network.GameServer.Dto;
using Assets.Model.Base.Network.ViberServer;
using Assets.Dependencies.Build;
using Json;

#endregion

namespace Assets.Model.Base.Common.SocialInteraction.Viber.Commands
{
    public class GetViberUsersCmd : BaseGetUsersCmd
    {
        /// <summary>
        /// Filled during Execute with one note per contact, including contacts without Has; OnOk
        /// publishes this list.
        /// </summary>
        private readonly List<ViberNote> _notes; 

        public GetViberUsersCmd()
            : base("GetViberUsers")
        {
            _notes = new List<ViberNote>();
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            var get = new RealViberUsersCmd();
            get.IfOk(cmd =>
            {
                foreach (var rowContact in cmd.Response.Dto.Contacts)
                {
                    _notes.Add(new ViberNote(rowContact.Key, rowContact.Value));
                }

                // Only contacts with Has are looked up on the auth server; for example, three
                // contacts with two flagged Has send two ids.
                var viberIds = _notes
                    .Where(n => n.Has)
                    .Select(n => n.Id)
                    .ToArray();
                
                // With no such ids, the auth request is skipped and the notes, none of which has
                // social ids, are published at once.
                if (viberIds.Length == 0)
                {
                    OnOk();
                    return;
                }

                LoadMapping(viberIds);
            }).IfError(cmd => OnError(new FaultDto
            {
                Message = string.Format("Viber Error: {0}", cmd.Response.Dto.Status)
            }));

            get.Execute();
        }

        void LoadMapping(string[] viberIds)
        {
            var authCmd = new RealMappingCmd(viberIds);
            authCmd.IfOk(cmd =>
            {
                // A null mapping publishes the notes without any social ids.
                var mapping = ((RealMappingCmd) cmd).Response.Dto.ViberIdToSocialIds;
                if (mapping == null)
                {
                    OnOk();
                    return;
                }

                foreach (var note in _notes)
                {
                    List<ClusterUserId> ids;
                    if (!mapping.TryGetValue(note.Id, out ids))
                        continue;
                    // Keys are cluster numbers; ToDictionary throws if the server lists the same
                    // cluster twice for one Viber id.
                    note.SocialIds = ids.ToDictionary(c => c.Cluster, c => AuthManager.CreateSocialId(c.SocialId));
                }

                // Notes whose SocialId is null, such as those with no mapping, are left out.
                var socialIds = _notes
                    .Select(n=>n.SocialId)
                    .Where(id => id != null)
                    .ToArray();

                // Only a false result from LoadNotes finishes the command here.
                if (!LoadNotes(socialIds))
                    OnOk();
            }).IfError(cmd => OnError(cmd.Response.FaultDto));

            authCmd.Execute();
        }

        protected override void OnOk()
        {
            // Also runs on success with no contacts, so an empty address book still replaces the
            // stored notes.
            AppModel.Social.Viber.Notes.Update(_notes);
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        protected override void OnError(FaultDto faultDto)
        {
            FaultDto = faultDto;
            Notifier.OnError();
            Notifier.OnFinished();
        }

        #region Virber request/response DTO

        private class ViberInput
        {
            [Json("token")] public string Token;
        }

        private class ViberOutput : ViberDto
        {
            [Json("AppAddressBook")] public Dictionary<string, ViberContactData> Contacts;
        }

        private class RealViberUsersCmd : ViberCmd<ViberInput, ViberOutput>
        {
            public RealViberUsersCmd()
            {
                const string method = "get_contacts";
                // The token is read from the Viber manager when the command is built, not when it
                // runs.
                Init(method, new ViberInput {Token = AppModel.Social.Viber.AcessToken});
            }

            protected override void OnOk(ViberOutput result)
            {
            }
        }

        #endregion

        #region Auth Request/Response DTO

        private class AuthInput
        {
            [Json("a")] public int AppId;
            [Json("v")] public string[] ViberIds;
        }

        private class AuthOutput
        {
            [Json("v")] public Dictionary<string, List<ClusterUserId>> ViberIdToSocialIds;
        }

        private class ClusterUserId
        {
            [Json("i")] public long SocialId;
            [Json("c")] public int Cluster;
        }

        private class RealMappingCmd : AuthCmd<AuthInput, AuthOutput>
        {
            public RealMappingCmd(string[] viberIds)
            {
                const string method = "GetClustersSocialIdsForViberIds";
                // The app id from build settings is sent along with the Viber ids.
                Init(method, new AuthInput {AppId = BuildSettings.ApplicationId, ViberIds = viberIds});
            }

            protected override void OnOk()
            {
            }
        }

        #endregion
    }
}
