using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Network.AuthServer.Dto;
using Assets.Model.Base.Network.GameServer;

namespace Assets.Model.Base.Gameplay.Login
{
    /// <summary>
    /// Holds the device's sign-in state per server cluster and the list of recent logins; every
    /// read and write of the state goes through _syncObject.
    /// </summary>
    public class AuthManager: IAuthActionsProcessor
    {
		private readonly object _syncObject = new object();

        public AuthManager()
        {}

        private const string StateKey = "AuthManager.State";
        private const string OldCredentialsSettingsKeyFormat = "AuthenticateCmd_{0}";
        private const string ClientDataKey = "AuthenticateCmd_ClientDataKey";

        private readonly static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private DeviceAuthState _state;

        /// <summary>
        /// Every handler is tried in turn and each returns at once unless its own params are set,
        /// so one action can trigger several steps; each step that runs advances or breaks the
        /// chain itself.
        /// </summary>
        void IAuthActionsProcessor.Process(DeviceAuthAction action, AuthActionsChain chain)
        {
            ProcessReplaceClusterBlock(action, chain);
            ProcessReplaceConnectionData(action, chain);
            ProcessReplaceStateTransparendData(action, chain);
            ProcessSetCluster(action, chain);
            ProcessAskQuestion(action, chain);
            ProcessSendToServer(action, chain);
            ProcessSaveState(action, chain);
        }

        void IAuthActionsProcessor.RestoreState()
        {
            AppModel.MainThread.DispatchOrEnqueue("AuthsManager.RestoreState", () =>
            {
                Log.Info("RestoreState");
                lock (_syncObject)
                {
                    _state = LoadState();
                }
            });
        }

        void IAuthActionsProcessor.SaveState()
        {
            AppModel.MainThread.DispatchOrEnqueue("AuthsManager.SaveState", () =>
            {
                Log.Info("SaveState");
                lock (_syncObject)
                {
                    SaveState();
                }
            });
        }

        public ClientData ClientData { get; private set; }
        public AuthOption Option { get; set; }
        public ExplicitLoginData ExplicitLogin { get; set; }

        public bool IsAuthenticated { get; set; }

        public void Initialize()
        {

            AppModel.MainThread.CheckCurrent();

            IsAuthenticated = false;

            lock (_syncObject)
            {

                InitializeState();

                InitializeClientData();
            }

            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.CheckCredentials);

        }

        private void InitializeState()
        {

            _state = LoadState();

            if (_state != null)
                return;

            // Only reached when no saved state exists locally or in the cloud; a migrated state is
            // saved at once so migration runs only on the first start.
            _state = Migrate();

            if (_state != null)
            {

                SaveState();
                
            }
        }

        /// <summary>
        /// Rebuilds state from the two old credential slots (index 0 guest, index 1 non-guest).
        /// Returns null when neither slot holds a user or the application id has no cluster mapped,
        /// so other apps never migrate.
        /// </summary>
        private static DeviceAuthState Migrate()
        {

            int? clusterId = null;

            if (BuildSettings.ApplicationId == 36)
                clusterId = 2000;

            if (BuildSettings.ApplicationId == 24)
                clusterId = 2100;

            var clusterBlock = new ClusterBlock();
            var credentialsKey = string.Format(OldCredentialsSettingsKeyFormat, 0);
            var guestCredentials = AppModel.Settings.Local.Get<AuthServerUserCredentials>(credentialsKey, true)
                                   ?? AppModel.Settings.Cloud.Get<AuthServerUserCredentials>(credentialsKey, true);
            // A guest is created only when the old slot has a social id; the security key is taken
            // as is.
            if (guestCredentials != null && guestCredentials.SocialId != null)
            {
                clusterBlock.Guest = new DeviceUser();
                clusterBlock.Guest.Credentials = new PrimaryCredentials(guestCredentials.SocialId.Value, guestCredentials.AuthSecurityKey);
            }

            var nonGuestCredentialsKey = string.Format(OldCredentialsSettingsKeyFormat, 1);
            var nonGuestCredentials = AppModel.Settings.Local.Get<AuthServerUserCredentials>(nonGuestCredentialsKey, true)
                                      ?? AppModel.Settings.Cloud.Get<AuthServerUserCredentials>(nonGuestCredentialsKey, true);
            // Проблема в том, что одних и тех же юзеров система могла сохранить в два разных слота
            // поэтому их надо определять через сравнения каталогов
            if (nonGuestCredentials != null && !IsEquals(clusterBlock.Guest, nonGuestCredentials))
            {

                clusterBlock.NonGuest = new DeviceUser();

                if (nonGuestCredentials.SocialId != null && nonGuestCredentials.AuthSecurityKey != null)
                    clusterBlock.NonGuest.Credentials = new PrimaryCredentials(nonGuestCredentials.SocialId.Value, nonGuestCredentials.AuthSecurityKey);

                if (nonGuestCredentials.Email != null && nonGuestCredentials.Password != null)
                    clusterBlock.NonGuest.GlobalCredentials = new GlobalAuthCredentials(nonGuestCredentials.Email, nonGuestCredentials.Password);
            }
            // The empty check runs before the cluster check; both lead to null, so no half-built
            // state is returned.
            if (clusterBlock.Guest == null && clusterBlock.NonGuest == null)
                return null;

            if(clusterId == null)
                return null;

            var state = new DeviceAuthState();
            state.CurrentClusterId = clusterId;
            state.ClusterIdToBlock.Add(clusterId.Value, clusterBlock);

            Log.Warn("Migration completed!");

            return state;
        }

        /// <summary>
        /// True only when the stored record looks like the guest: it has a social id and key, lacks
        /// an email and password pair, and its social id matches the guest's id. Any missing piece
        /// yields false, so the user is kept as non-guest.
        /// </summary>
        private static bool IsEquals(DeviceUser guest, AuthServerUserCredentials authorized)
        {
            if (guest == null || authorized == null)
                return false;
            if (authorized.SocialId == null || authorized.AuthSecurityKey == null)
                return false;
            if (authorized.Email != null && authorized.Password != null)
                return false;
            // guest.Credentials is used without a null check; Migrate only creates a guest with
            // credentials set.
            return guest.Credentials.Id == authorized.SocialId.Value;
        }

        private void InitializeClientData()
        {
            ClientData = LoadClientData();
        }

        /// <summary>
        /// Local data wins over cloud. Data restored from the cloud gets a new client guid, so a
        /// second device restoring the same backup does not share a guid with the first.
        /// </summary>
        private static ClientData LoadClientData()
        {
            var restoredFromCloud = false;
            var data = AppModel.Settings.Local.Get<ClientData>(ClientDataKey, true);
            if (data == null)
            {
                data = AppModel.Settings.Cloud.Get<ClientData>(ClientDataKey, true);
                if (data != null)
                    restoredFromCloud = true;
            }
            if (data == null)
                data = new ClientData();
            MigrateClientData(data);
            if (string.IsNullOrEmpty(data.ClientGuid) || restoredFromCloud)
                data.ClientGuid = Guid.NewGuid().ToString();
            return data;
        }

        /// <summary>
        /// Converts the old Accounts list into LastSuccessfulLogins once; data that already has the
        /// new list is left untouched. Entries without any usable credential pair are dropped.
        /// </summary>
        private static void MigrateClientData(ClientData data)
        {
            if (data.LastSuccessfulLogins != null)
                return;

            if (data.Accounts == null)
                return;

            data.LastSuccessfulLogins = new List<DeviceUser>();
            foreach (var credentialsDto in data.Accounts)
            {
                
                var user = new DeviceUser();

                if (credentialsDto.SocialId != null && credentialsDto.AuthSecurityKey != null)
                    user.Credentials = new PrimaryCredentials(credentialsDto.SocialId.Value, credentialsDto.AuthSecurityKey);

                if (credentialsDto.Email != null && credentialsDto.Password != null)
                    user.GlobalCredentials = new GlobalAuthCredentials(credentialsDto.Email, credentialsDto.Password);


                if (user.Credentials != null || user.GlobalCredentials != null)
                    data.LastSuccessfulLogins.Add(user);

            }

        }

        /// <summary>
        /// The locale comes from game server credentials when present, otherwise from the device
        /// setting.
        /// </summary>
        public void InitRequestDto(AuthRequestDto dto, List<DeviceAuthActionResult> results)
        {
            var gsSettings = AppModel.Settings.GameServer;
            var locale = gsSettings == null || gsSettings.Credentials == null ? AppModel.Settings.Device.DeviceLocale : gsSettings.Credentials.Locale;

	        lock (_syncObject)
	        {
		        dto.AppId = BuildSettings.ApplicationId;
		        dto.DeviceLocale = locale;

		        // The state object itself is handed to the request, not a copy, so later changes
		        // to it before sending also reach the dto.
		        dto.DeviceAuthState = _state;
		        dto.ActionResults = results;

		        dto.CurrentLoggedFbUser = AppModel.Social.Facebook.CreateCredentials();
                dto.CurrentLoggedViberUser = AppModel.Social.Viber.CreateCredentials();
	        }
        }

        /// <summary>
        /// Null means the server sent nothing to run; callers must handle that rather than an empty
        /// chain.
        /// </summary>
        public AuthActionsChain ProcessResponseDto(AuthResponseDto dto)
        {
            if(dto.Actions == null || dto.Actions.Count == 0)
                return null;

            return new AuthActionsChain(this, dto.Actions);
        }
        

        private void ProcessReplaceClusterBlock(DeviceAuthAction action, AuthActionsChain chain)
        {
            if (action.ReplaceClusterBlockParams == null)
                return;

            Log.Info("Cluster block replaced");

            lock (_syncObject)
            {
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }

                var clusterId = action.ReplaceClusterBlockParams.ClusterId;
                var block = action.ReplaceClusterBlockParams.ClusterBlock;
                _state.ClusterIdToBlock[clusterId] = block;

                chain.Next(null);
            }
        }

        private void ProcessReplaceConnectionData(DeviceAuthAction action, AuthActionsChain chain)
        {
            if (action.ReplaceConnectionDataParams == null)
                return;

            Log.Info("Cluster block replaced");

            lock (_syncObject)
            {
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }

                var dto = action.ReplaceConnectionDataParams;
                ClusterBlock block;
                // Creates the cluster block on first sight so connection data can arrive before
                // any user for that cluster.
                if (!_state.ClusterIdToBlock.TryGetValue(dto.Cluster.Id, out block))
                    _state.ClusterIdToBlock.Add(dto.Cluster.Id, block = new ClusterBlock());

                block.Cluster = dto.Cluster;
                block.ClusterHash = dto.ClusterHash;

                chain.Next(null);
            }
        }

        private void ProcessReplaceStateTransparendData(DeviceAuthAction action, AuthActionsChain chain)
        {
            if (action.ReplaceStateTransparendDataParams == null)
                return;

            Log.Info("Cluster block replaced");

            lock (_syncObject)
            {
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }

                _state.TransparentData = action.ReplaceStateTransparendDataParams.TransparentData;
                chain.Next(null);
            }
        }

        private void ProcessSetCluster(DeviceAuthAction action, AuthActionsChain chain)
        {
            if (action.SetClusterParams == null)
                return;

            Log.InfoFormat("Cluster setted to: {0}", action.SetClusterParams.ClusterId);
                
            lock (_syncObject)
            {
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }

                _state.CurrentClusterId = action.SetClusterParams.ClusterId;
                chain.Next(null);
            }
        }

        private void ProcessAskQuestion(DeviceAuthAction action, AuthActionsChain chain)
        {
            if (action.AskQuestionParams == null)
                return;

            Log.Info("Ask question");

            var evt = new GlobalEventAskQuestion();
            evt.Params = action.AskQuestionParams;
            // The chain waits until the question is answered; an error or dismissal breaks it with
            // rollback.
            evt.ResultCallback = anwser => ProcessAskQuestionAnswer(action, chain, anwser);
            evt.ErrorCallback = () => chain.Break(true);

            StaticEvent.DispatchEnqueue(evt);
        }

        private void ProcessAskQuestionAnswer(DeviceAuthAction action, AuthActionsChain chain, QuestionOption answer)
        {
            // Actions attached to the chosen option are added to the chain before it moves on, so
            // they run next.
            if (answer != null)
                chain.Extend(answer.Actions);
            if (answer == null || !answer.SendResult)
            {
                chain.Next(null);
            }
            else
            {

                chain.Next(new DeviceAuthActionResult
                {
                    AskQuestionParams = new AskQuestionResultParams
                    {
                        Id = action.AskQuestionParams.Id,
                        SelectedOptionId = answer.OptionId,
                        TransparentData = answer.TransparentData
                    }
                });
            }
        }

        private void ProcessSendToServer(DeviceAuthAction action, AuthActionsChain chain)
        {
            if (action.SendToServerParams == null)
                return;

            // The result arrives in the command callbacks: Stop breaks without rollback, Rollback
            // and any error break with rollback, and every other value continues.
            new ProcessActionCmd(action, chain)
                .SwitchNotifierToSyncMode()
                .IfOk((cmd) =>
                {
                    switch (cmd.Dto.SequenceAction)
                    {

                        case SequenceAction.Stop:
                            chain.Break(false);
                            break;

                        case SequenceAction.Rollback:
                            chain.Break(true);
                            break;

                        default:
                            chain.Next(null);
                            break;

                    }
                })
                .IfError((cmd) => chain.Break(true))
                .Execute();
        }

        private void ProcessSaveState(DeviceAuthAction action, AuthActionsChain chain)
        {
            if (action.Type != DeviceAuthActionType.SaveState)
                return;

            // Saving is queued for the main thread, and the chain only moves on after the save has
            // run.
            AppModel.MainThread.DispatchOrEnqueue("AuthsManager.ProcessSaveState", () =>
            {
                Log.Info("SaveState");
                lock (_syncObject)
                {
                    SaveState();
                }

                chain.Next(null);
            });
        }

        
        public bool HasState()
        {
            lock (_syncObject)
            {
                return _state != null;
            }
        }

        public bool HasGuest(int cluster)
        {
            lock (_syncObject)
            {
                var block = GetClusterBlock(cluster);
                return block != null && block.Guest != null;
            }
        }

        public DeviceUser GetCurrent()
        {
            lock (_syncObject)
            {
                var block = GetClusterBlock();
                return block == null ? null : block.GetUserByPriority();
            }
        }

        public int? GetCurrentClusterId()
        {
            lock (_syncObject)
            {
                return _state == null ? null : _state.CurrentClusterId;
            }
        }

        public GameCluster GetCluster(int id)
        {
            lock (_syncObject)
            {
                var block = GetClusterBlock(id);
                return block == null ? null : block.Cluster;
            }
        }

        public DeviceUser GetDeviceUser(int clusterId)
        {
            lock (_syncObject)
            {
                var block = GetClusterBlock(clusterId);
                return block == null ? null : block.GetUserByPriority();
            }
        }

        public void SetDeviceUser(int clusterId, DeviceUser user, bool guest)
        {
            AppModel.MainThread.CheckCurrent();

            lock (_syncObject)
            {
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }

                _state.CurrentClusterId = clusterId;
                ClusterBlock block;
                if (!_state.ClusterIdToBlock.TryGetValue(clusterId, out block))
                    _state.ClusterIdToBlock.Add(clusterId, block = new ClusterBlock());
                if(guest)
                    block.Guest = user;
                else
                    block.NonGuest = user;

                SaveState();
            }

        }

        public DeviceUser GetGuest(int clusterId)
        {
            lock (_syncObject)
            {
                var block = GetClusterBlock(clusterId);
                return block == null ? null : block.Guest;
            }
        }

        public List<GameCluster> GetClusters()
        {
            lock (_syncObject)
            {
                if (_state == null)
                    return null;

                var result = new List<GameCluster>();
                foreach (var kvp in _state.ClusterIdToBlock)
                {
                    result.Add(kvp.Value.Cluster);
                }

                return result;
            }
        }

        public int GetUsersCount()
        {
            lock (_syncObject)
            {
                if (_state == null)
                    return 0;

                // Counts clusters that hold at least one user, not the total number of users.
                return _state.ClusterIdToBlock.Count(kvp => kvp.Value.GetUserByPriority() != null);
            }
        }

        public ClusterBlock GetFirstBlock()
        {
            lock (_syncObject)
            {
                if (_state == null)
                    return null;

                foreach (var kvp in _state.ClusterIdToBlock)
                {
                    var user = kvp.Value.GetUserByPriority();
                    if (user != null) return kvp.Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns an empty list when there is no state.
        /// </summary>
        public List<int> GetUserClusterIds()
        {
            lock (_syncObject)
            {
                var result = new List<int>();

                if (_state == null)
                    return result;

                foreach (var kvp in _state.ClusterIdToBlock)
                {
                    var id = kvp.Key;
                    var block = kvp.Value;
                    var user = block.GetUserByPriority();
                    if (user != null)
                        result.Add(id);
                }

                return result;
            }
        }

        public Dictionary<int, List<string>> GetUserIdsByClusters()
        {
            lock (_syncObject)
            {
                if (_state == null)
                    return null;

                var result = new Dictionary<int, List<string>>();

                foreach (var kvp in _state.ClusterIdToBlock)
                {
                    var clusterId = kvp.Key;
                    var block = kvp.Value;
                    List<string> ids = null;

                    if (block.Guest != null && block.Guest.Credentials != null)
                        ids = new List<string> {CreateSocialId(block.Guest.Credentials.Id)};

                    if (block.NonGuest != null && block.NonGuest.Credentials != null)
                    {
                        if(ids == null)
                            ids = new List<string>();
                        ids.Add(CreateSocialId(block.NonGuest.Credentials.Id));
                    }

                    if (ids != null)
                        result.Add(clusterId, ids);
                }

                return result;
            }
        }

        /// <summary>
        /// Moves the current user to the front of the recent list, replacing any entry with the
        /// same auth key. Users without credentials never replace an entry, so they can appear more
        /// than once.
        /// </summary>
        public void AddSuccessfulLogin()
        {
            AppModel.MainThread.DispatchOrEnqueue("AuthManager.AddSuccessfulLogin", () =>
            {
                lock (_syncObject)
                {
                    var data = ClientData.LastSuccessfulLogins;

                    var user = GetCurrent();
                    if (user == null)
                    {
                        Log.Error("Can't add successful login, current user is null!");
                        return;
                    }

                    data.RemoveAll(u => user.Credentials != null && u.Credentials != null && user.Credentials.AuthKey == u.Credentials.AuthKey);
                    data.Insert(0, user);

                    // Keeps at most 10 entries; for example 11 entries are cut down to the first
                    // 10.
                    if(data.Count >= 10)
                        ClientData.LastSuccessfulLogins = data.GetRange(0, 10);

                    SaveClientData();
                }
            });
        }

        public void ChangeEmails(string currentEmail, string newEmail)
        {
            PerformAction(currentEmail, (u) => { u.GlobalCredentials.Email = newEmail; });
        }

        public void ResetPasswords(string email)
        {
            PerformAction(email, (u) => { u.GlobalCredentials.Password = null; });
        }

        /// <summary>
        /// Applies the change to the non-guest user of every cluster whose email matches, ignoring
        /// case, then saves once. Guests are never changed.
        /// </summary>
        private void PerformAction(string email, Action<DeviceUser> action)
        {
            AppModel.MainThread.CheckCurrent();

            lock (_syncObject)
            {
                if (_state == null)
                {
                    Log.Error("State is null nothing to change");
                    return;
                }

                if (_state == null)
                    return;

                foreach (var kvp in _state.ClusterIdToBlock)
                {
                    var user = kvp.Value.NonGuest;
                    if (user == null || user.GlobalCredentials == null) continue;


                    if (!string.Equals(user.GlobalCredentials.Email, email, StringComparison.OrdinalIgnoreCase))
                        continue;

                    action(user);
                }

                SaveState();
            }
        }

        /// <summary>
        /// For example, id 42 gives "um42".
        /// </summary>
        public static string CreateSocialId(long id)
        {
            return string.Format("um{0}", id);
        }

        /// <summary>
        /// With no argument the current cluster is used; if there is no state, no current cluster
        /// or no block, the result is null.
        /// </summary>
        private ClusterBlock GetClusterBlock(int? clusterId = null)
        {
            if (_state == null)
                return null;

            clusterId = clusterId ?? _state.CurrentClusterId;
            if (clusterId == null)
                return null;

            ClusterBlock block;
            _state.ClusterIdToBlock.TryGetValue(clusterId.Value, out block);
            if (block == null)
                return null;

            return block;
        }

        /// <summary>
        /// Writes to both local and cloud storage; a null state is not saved and stored copies are
        /// left as they are.
        /// </summary>
        private void SaveState()
        {
            if (_state == null)
            {
                Log.Warn("Auth state not saved, it's null");
                return;
            }

            AppModel.Settings.Local.Set(StateKey, _state);
            AppModel.Settings.Cloud.Set(StateKey, _state);
        }

        /// <summary>
        /// Local storage wins; the cloud copy is only read when nothing is stored locally.
        /// </summary>
        private static DeviceAuthState LoadState()
        {
            return AppModel.Settings.Local.Get<DeviceAuthState>(StateKey, true)
                   ?? AppModel.Settings.Cloud.Get<DeviceAuthState>(StateKey, true);
        }

        /// <summary>
        /// A null ClientData deletes the stored copies rather than writing null.
        /// </summary>
        private void SaveClientData()
        {
            if (ClientData == null)
            {
                AppModel.Settings.Local.DeleteKey(ClientDataKey);
                AppModel.Settings.Cloud.DeleteKey(ClientDataKey);
            }
            else
            {
                AppModel.Settings.Local.Set(ClientDataKey, ClientData);
                AppModel.Settings.Cloud.Set(ClientDataKey, ClientData);
            }
        }
    }
}
