/*
 * Persists auth credentials and client data as JSON in both local and cloud settings, and restores
 * them at startup. InitCredentials fills AppModel.Settings.AuthServer.Credentials from storage,
 * preferring Authorized over Guest and creating empty credentials when neither exists. Each load
 * tries local storage first and falls back to the cloud copy; a load that throws wipes both copies
 * and returns null. Each save goes to the main thread through DispatchOrEnqueue and writes the
 * same string to local and cloud, saving each store right after. PushCredentialsToClientData keeps
 * a most-recent-first account list inside ClientData.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Events;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Logging;
using Assets.Model.Base.Network.AuthServer;
using Json;

namespace Assets.Model.Base.Gameplay.Login
{
    public static class AuthenticateUtils
    {
        #region BaseRegion

        /// <summary>
        /// Filled with the integer value of AccountType, giving "AuthenticateCmd_0" for Guest and
        /// "AuthenticateCmd_1" for Authorized.
        /// </summary>
        private const string CredentialsSettingsKeyFormat = "AuthenticateCmd_{0}";
        private const string ClientDataKey = "AuthenticateCmd_ClientDataKey";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        public static AuthOption Option = AuthOption.Default;

        /// <summary>
        /// Does nothing if credentials are already set. Otherwise Authorized wins over Guest when
        /// both are stored; with neither, fresh credentials are created and the CheckCredentials
        /// loading event is queued.
        /// </summary>
        public static void InitCredentials()
        {
            if (AppModel.Settings.AuthServer.Credentials != null)
                return;

            AuthServerUserCredentials credentials = LoadCredential(AccountType.Authorized);
            if (credentials != null)
            {
                AppModel.Settings.AuthServer.Credentials = credentials;
                return;
            }

            credentials = LoadCredential(AccountType.Guest);
            if (credentials != null)
            {
                AppModel.Settings.AuthServer.Credentials = credentials;
                return;
            }

            // Generate new credentials if account not exists
            AppModel.Settings.AuthServer.Credentials = new AuthServerUserCredentials();
            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.CheckCredentials);
        }

        public static AuthServerUserCredentials GetGuestCredentials()
        {
            return LoadCredential(AccountType.Guest);
        }

        public static AuthServerUserCredentials GetAuthorizedCredentials()
        {
            return LoadCredential(AccountType.Authorized);
        }

        /// <summary>
        /// The write may run later when called off the main thread, so storage holds the value only
        /// after the dispatched action runs. Null credentials are stored as an empty string, which
        /// LoadCredential reads back as none.
        /// </summary>
        public static void SaveCredentials(AccountType account, AuthServerUserCredentials credentials)
        {
            AppModel.MainThread.DispatchOrEnqueue("Save credentials",
                () =>
                {
                    string credentialsStr = credentials != null ? credentials.ToJsonStr() : string.Empty;
                    Log.InfoFormat("Save AuthUserCredentials for {0}", account.ToString());
                    AppModel.Settings.Local.SetString(string.Format(CredentialsSettingsKeyFormat, (int) account),
                        credentialsStr);
                    AppModel.Settings.Local.Save();
                    AppModel.Settings.Cloud.SetString(string.Format(CredentialsSettingsKeyFormat, (int) account),
                        credentialsStr);
                    AppModel.Settings.Cloud.Save();
                });
        }

        /// <summary>
        /// Returns the local copy when it is non-empty; the cloud copy is read only when the local
        /// string was empty or parsed to null. A read or parse failure in either stage queues an
        /// empty write to both stores for that account and returns null, so a later call finds
        /// nothing.
        /// </summary>
        private static AuthServerUserCredentials LoadCredential(AccountType account)
        {
            AuthServerUserCredentials result = null;

            try
            {
                string credentialsStr =
                    AppModel.Settings.Local.GetString(string.Format(CredentialsSettingsKeyFormat, (int) account));
                if (!string.IsNullOrEmpty(credentialsStr))
                    result = credentialsStr.FromJsonStr<AuthServerUserCredentials>();
                Log.InfoFormat("AuthUserCredentials for {0} from local storage: {1}", account.ToString(),
                    string.IsNullOrEmpty(credentialsStr) ? "none" : "found");

            }
            catch
            {
                Log.ErrorFormat(
                    "Failed to load local saved user auth credentials! Saved data will be reseted!\nAccount: '{0}'",
                    account.ToString());
                SaveCredentials(account, null);
                return null;
            }

            try
            {
                if (result == null)
                {
                    string credentialsStr =
                        AppModel.Settings.Cloud.GetString(string.Format(CredentialsSettingsKeyFormat, (int) account));
                    if (!string.IsNullOrEmpty(credentialsStr))
                        result = credentialsStr.FromJsonStr<AuthServerUserCredentials>();
                    Log.InfoFormat("AuthUserCredentials for {0} from cloud storage: {1}", account.ToString(),
                        string.IsNullOrEmpty(credentialsStr) ? "none" : "found");
                }
            }
            catch
            {
                Log.ErrorFormat(
                    "Failed to load cloud saved user auth credentials! Saved data will be reseted!\nAccount: '{0}'",
                    account.ToString());
                SaveCredentials(account, null);
                return null;
            }
            return result;
        }

        /// <summary>
        /// Mutates and returns the given data, creating it and its list when null. Any entry with
        /// the same AuthSecurityKey is removed before the credentials go to index 0, so each key
        /// appears once. The list is then cut to 10: with 10 distinct entries, a new key makes 11
        /// and GetRange drops the last, oldest one. Null credentials only ensure the list exists.
        /// </summary>
        public static ClientData PushCredentialsToClientData(ClientData data, AuthServerUserCredentials credentials)
        {
            data = data ?? new ClientData();
            data.Accounts = data.Accounts ?? new List<AuthServerUserCredentials>();
            if (credentials != null)
            {
                data.Accounts.RemoveAll((c) => c.AuthSecurityKey == credentials.AuthSecurityKey);
                data.Accounts.Insert(0, credentials);
                if (data.Accounts.Count >= 10)
                    data.Accounts = data.Accounts.GetRange(0, 10);
            }
            return data;
        }

        /// <summary>
        /// Works like SaveCredentials: main-thread dispatch, null stored as an empty string, local
        /// written before cloud.
        /// </summary>
        public static void SaveClientData(ClientData data)
        {
            AppModel.MainThread.DispatchOrEnqueue("Save ClientData",
                () =>
                {
                    string dataStr = data != null ? data.ToJsonStr() : string.Empty;
                    AppModel.Settings.Local.SetString(ClientDataKey, dataStr);
                    AppModel.Settings.Local.Save();
                    AppModel.Settings.Cloud.SetString(ClientDataKey, dataStr);
                    AppModel.Settings.Cloud.Save();
                    Log.Info("Save ClientData");
                });
        }

        /// <summary>
        /// Reads local first and falls back to the cloud only when the local string is empty.
        /// </summary>
        public static ClientData LoadClientData()
        {
            try
            {
                bool hasClientGUID = false;
                string dataStr = AppModel.Settings.Local.GetString(ClientDataKey);
                if (string.IsNullOrEmpty(dataStr))
                {
                    // Set only on the cloud fallback; it forces a new ClientGUID below even when
                    // the cloud copy carried one.
                    hasClientGUID = true;
                    dataStr = AppModel.Settings.Cloud.GetString(ClientDataKey);
                }
                Log.Info("Load ClientData");
                ClientData result = null;
                if (!string.IsNullOrEmpty(dataStr))
                    result = dataStr.FromJsonStr<ClientData>();
                // Empty stores give a fresh ClientData rather than null.
                result = result ?? new ClientData();
                if (string.IsNullOrEmpty(result.ClientGUID) || hasClientGUID)
                {
                    result.ClientGUID = Guid.NewGuid().ToString();
                    Log.InfoFormat("Generate GUID: {0}", result.ClientGUID);
                }
                return result;
            }
            catch
            {
                // On any failure both stores are cleared and null is returned, so callers must
                // handle a null ClientData.
                Log.Error("Failed to load ClientData! Saved data will be reseted!");
                SaveClientData(null);
                return null;
            }
        }

        /// <summary>
        /// The integer values form the settings key, so renumbering would leave stored credentials
        /// under keys no longer read.
        /// </summary>
        public enum AccountType
        {
            Guest = 0, // Must be 0 fird for compatibility with PlayerPrefs
            Authorized = 1,
            Empty = 2
        }

        public enum AuthOption
        {
            Default,
            ClearLogin,
            InteractionRequired,
            ForceLogin,
            Support
        }
    }
}
