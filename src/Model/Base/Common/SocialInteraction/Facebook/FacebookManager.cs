/*
 * Wraps the Facebook Unity SDK for the game: SDK start-up with queued callbacks, login and extra
 * read permissions, loading the account, friends and app requests through the Graph API, and
 * sending gift and invite app requests. Init must run first; FB.Init's completion sets CanUse and
 * runs whatever PerformAfterInit queued. UpdateAccount loads /me into AccountInfo and Notes, then
 * UpdateFriends loads friends, resolves unknown users through a game command, then processes
 * incoming invites and gifts, sends friend ids and requests business ids. AccountInfo, Friends,
 * Invites and Notes are shared by these steps, and Clear resets most of them. Request payloads
 * pack the cluster id and social id into underscore-separated strings, which the TryGet…ClusterId
 * helpers split back apart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.Dependencies;
using Assets.Dependencies.Build;
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Common.SocialInteraction.Facebook.Commands;
using GetFacebookUsersCmd = Assets.Model.Base.Common.SocialInteraction.Facebook.Commands.GetFacebookUsersCmd;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Stats;
using Assets.Model.Base.Gameplay.Stats.Commands;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base;
using Facebook.Unity;
using Json;

namespace Assets.Model.Base.Common.SocialInteraction.Facebook
{
    public class FacebookManager
    {
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
        /// <summary>
        /// Local settings key holding the last successful invitation time, stored as
        /// DateTime.ToBinary text and read back by CheckInvitationDate.
        /// </summary>
        private const string FbLastInvitationDateKey = "FacebookManager.FbLastInvitationDate";

        /// <summary>
        /// Cast to int as the key into both dictionaries below, and converted with ToString to name
        /// actions in log lines.
        /// </summary>
        private enum RequestType
        {
            SendResourcesGift = 0,
            SendInvite = 1
        }

        public readonly FacebookNoteManager Notes = new FacebookNoteManager();
        public readonly FacebookTrackingManager TrackingManager = new FacebookTrackingManager();

        /// <summary>
        /// Marker strings written into outgoing request data; ProcessInvites and ProcessGifts pass
        /// the same markers to GetByContainsData to pick incoming requests of each kind.
        /// </summary>
        private readonly Dictionary<int, string> _requestTypesData = new Dictionary<int, string>
        {
            { (int)RequestType.SendResourcesGift, "resGift" },
            { (int)RequestType.SendInvite, "invite" }
        };

        /// <summary>
        /// Only the gift type has an open graph object id, so SendRequest gets a null openGraph for
        /// any other type.
        /// </summary>
        private readonly Dictionary<int, string> _openGraphRequests = new Dictionary<int, string>
        {
            { (int)RequestType.SendResourcesGift, BuildSettings.FacebookSendResourcesGiftId }
        };

        /// <summary>
        /// The /me field list includes apprequests and permissions, which later code reads through
        /// AccountInfo.Requests and Permissions.
        /// </summary>
        private const string UserFiedsGraph = "id,name,email,first_name,last_name,locale,link,timezone,gender," +
                                              "apprequests,permissions,picture.type(large)";
        private const string FriendsFieldsGraph = "id,name";
        /// <summary>
        /// Invite payloads take the form prefix, cluster, social id, marker. For example
        /// "i_5_123_invite" splits into four parts on '_', with the cluster at index 1.
        /// </summary>
        private const string SocialInvitePrefix = "i_";
        /// <summary>
        /// Gift recipients are sent in batches of at most this many per app request; see
        /// SendPackOfGifts.
        /// </summary>
        private const int MaxSendingGifstCount = 50;

        public bool IsLoggedIn { get { return FB.IsLoggedIn; } }

        public string UserId
        {
            get { return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; }
        }

        public FacebookAccountInfo AccountInfo { get; private set; }
        public List<FacebookNote> Friends { get; private set; }
        public List<FacebookInvite> Invites { get; private set; }

        public FacebookPermissions Permissions
        {
            get { return AccountInfo != null ? AccountInfo.Permissions : null; }
        }

        /// <summary>
        /// Set to true only inside the FB.Init completion callback. Nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool CanUse { get; private set; }

        /// <summary>
        /// Multicast delegate collecting callbacks queued by PerformAfterInit before the SDK is
        /// initialized. Init's completion callback invokes them.
        /// </summary>
        private Action _initCallbacks;

        public FacebookCredentials CreateCredentials()
        {
	        // Returns null when not logged in. Otherwise both values come from the current access
	        // token.
	        if (!IsLoggedIn) return null;
	        var authenticationData = new FacebookCredentials
	        {
		        AccessToken = AccessToken.CurrentAccessToken.TokenString,
		        UserId = AccessToken.CurrentAccessToken.UserId
            };
            return authenticationData;
        }

        public void Init()
        {
	        // Returns early once the SDK is initialized, so repeated calls do not re-run FB.Init.
	        // CanUseFacebook always returns true, so only the initialized check matters.
	        if (FB.IsInitialized || !CanUseFacebook()) return;

	        Log.Info("Call init");
	        try
	        {
		        FB.Init(() =>
		        {
			        // CanUse is set before the queued callbacks run, so those callbacks already
			        // see it as true.
			        CanUse = true;
			        Log.InfoFormat("Successfully inited [LoggedIn={0}]", FB.IsLoggedIn);

			        if (_initCallbacks != null)
			        {
				        _initCallbacks();
			        }
		        });
	        }
	        catch (Exception ex)
	        {
		        Log.Error("Failed to init", ex);
	        }
        }

        public void ActivateApp()
        {
            // The activation call is deferred through PerformAfterInit, so calling this before
            // Init has finished is allowed.
            PerformAfterInit(() =>
            {
                Log.Info("Call activate app");
                try
                {
                    FB.ActivateApp();
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to activate app", ex);
                }
            });
        }

        /// <summary>
        /// A null callback is ignored. If the SDK is initialized, the callback runs at once on the
        /// caller's stack; otherwise it waits in _initCallbacks until FB.Init completes. If Init is
        /// never called or throws, queued callbacks never run.
        /// </summary>
        public void PerformAfterInit(Action callback)
        {
            if (callback == null) return;

            if (FB.IsInitialized)
                callback();
            else
                _initCallbacks += callback;
        }

        public void Login(Action<bool, string> callback)
        {
            // Returns without invoking the callback when the SDK is not initialized, so callers
            // must not wait for a reply in that case.
            if (!FB.IsInitialized)
                return;

            try
            {
                // RequestFriends later requires the user_friends grant requested here.
                var scope = new[] {"public_profile", "user_friends", "email"};

                Log.InfoFormat("Call login with scope: [{0}]", scope);

                // There are three outcomes: an error; no error but still logged out, which is
                // treated as a user cancel; or success. The callback receives result.Error, which
                // is null for both cancel and success.
                FB.LogInWithReadPermissions(scope, result => 
                {
	                var success = false;
	                if (result.Error != null)
	                {
		                Log.WarnFormat("Login failed: [Error={0}]", result.Error);
	                }
	                else if (!FB.IsLoggedIn)
	                {
		                Log.Info("Login canceled by user");
	                }
	                else
	                {
		                Log.InfoFormat("Login success: [UserId={0}]", AccessToken.CurrentAccessToken.UserId);
		                success = true;
	                }

	                if (callback != null)
	                {
		                callback(success, result.Error);
	                }
                });
            }
            catch (Exception ex)
            {
	            Log.Error("Failed to login", ex);
	            
	            if (callback != null)
                {
                    callback(false, ex.Message);
                }
            }
        }

        public bool HasPermission(string key)
        {
	        // Returns false until permissions have been loaded through UpdateAccount or
	        // LoadPermissions.
	        return Permissions != null && Permissions.HasPermission(key);
        }

        public List<string> GetPermissinsList()
        {
	        // Returns an empty list rather than null while permissions are not loaded.
	        return Permissions != null ? Permissions.GetPermissionsList() : new List<string>();
        }

        /// <summary>
        /// Re-runs the read-permission login with the extra permissions. On success it reloads
        /// /me/permissions through LoadPermissions, which then calls the callback. If the SDK is
        /// not initialized or the list is null, it returns without calling the callback.
        /// </summary>
        public void RequestAdditionalPermissions(IEnumerable<string> permissons, Action<bool, string> callback)
        {
            if (!FB.IsInitialized) return;

	        Log.InfoFormat("Request additional permission: [{0}]", permissons);
	        if (permissons == null) return;
	        
	        try
	        {
				FB.LogInWithReadPermissions(permissons, result =>
				{
					if (result.Error != null)
					{
						Log.WarnFormat("Request permission finished with error: [{0}]", result.Error);
						if (callback != null)
						{
							callback(false, result.Error);
						}
					}
					else
					{
						Log.Info("Request permission finished without errors");
						LoadPermissions(callback);
					}
				});
			}
	        catch (Exception ex)
	        {
				Log.Error("Failed to request additional permission", ex);
		        
		        if (callback != null)
		        {
			        callback(false, ex.Message);
		        }
	        }
        }

        public void Logout()
        {
            // When not logged in, Clear is skipped as well.
            if (!FB.IsLoggedIn) return;

            Log.Info("Call logout");

            try
            {
                FB.LogOut();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to logout", ex);
            }

            // Clear runs even when FB.LogOut threw, so local account state is always dropped after
            // a logout attempt.
            Clear();
        }

        /// <summary>
        /// Chains the /me request, AccountInfo and Notes updates, then onUpdate, then
        /// UpdateFriends. If the request fails or its response cannot be parsed, none of the later
        /// steps run.
        /// </summary>
        public void UpdateAccount(Action onUpdate = null)
        {
            if (!FB.IsLoggedIn) return;
            
            Log.Info("Call LoadUserInfo");

			try
			{
				FB.API("/me", HttpMethod.GET,
					result =>
					{
						ProcessApiResponce<FacebookAccountInfo>(
							result, "LoadAccountInfo",
							(success, info, messge) =>
							{
								// info is null after an API error, an empty response or a JSON
								// parse failure.
								if (info == null) return;
                                
                                AccountInfo = info;
								Notes.Update(info);
								if (onUpdate != null)
								{
									onUpdate.Invoke();
								}

								// Friends are loaded only after AccountInfo is set, because
								// RequestFriends checks the user_friends grant through
								// AccountInfo.Permissions.
								UpdateFriends();
							});
					},
					new Dictionary<string, string>
					{
						{ "fields", UserFiedsGraph }
					});
			}
			catch (Exception ex)
			{
				Log.Error("Failed to load FB account info", ex);
			}
        }

        public void UpdateFriends()
        {
			// If RequestFriends returns early because the user is logged out or lacks
			// user_friends, this continuation never runs.
			RequestFriends(() => 
			{
				if (!AppViewModel.Facebook.IsConnected) return;

				// Notes with an empty SocialId are the friends still unknown to the game server;
				// their ids are sent to GetFacebookUsersCmd.
				var notes = Notes.Get(note => string.IsNullOrEmpty(note.SocialId));
				var friendIds = notes.Select(note => note.Id).ToList();
				if (friendIds.Count > 0)
				{
					var cmd = new GetFacebookUsersCmd(friendIds);
					// ProcessRequests and SendFriendIds wait for the command to succeed and do not
					// run if it fails. RequestBusinessIds is called below right after the command
					// starts, whatever its outcome.
					cmd.IfOk(_ =>
					{
						ProcessRequests();
						SendFriendIds();
					}).Execute();
				}
				else
				{
					ProcessRequests();
					SendFriendIds();
				}

				RequestBusinessIds();
			});
        }

        /// <summary>
        /// Sends the social ids of friends that have one. Nothing is sent when Friends is not
        /// loaded or no friend has a social id. Command errors show no popup.
        /// </summary>
        private void SendFriendIds()
        {
	        if (!AppModel.IsActive) return;
	        if (Friends == null) return;

	        var friendIds = Friends.Where(f => f.SocialId != null).Select(f => f.SocialId).ToList();
	        if (friendIds.Count == 0) return;

	        var cmd = new SetFriendUserIdsCmd(friendIds);
	        cmd.DisableErrorPopup().Execute();
        }

        private void ProcessRequests()
        {
	        if (!AppModel.IsActive) return;
	        
	        // Requires app requests loaded by UpdateAccount. Invites are handled before gifts.
	        if (AccountInfo == null || AccountInfo.Requests == null) return;

	        ProcessInvites();
	        ProcessGifts();
        }

        /// <summary>
        /// Handles invites only when the user has no inviter recorded. Among invites that lack a
        /// parsable cluster or belong to the current cluster, it picks the newest by CreationTime,
        /// records its sender as inviter and closes it once SetFacebookInviterCmd succeeds. All
        /// remaining invites go to the overload.
        /// </summary>
        private void ProcessInvites()
        {
	        var invites = AccountInfo.Requests.GetByContainsData(_requestTypesData[(int)RequestType.SendInvite], 
		        SocialInvitePrefix);

	        bool inviterNotSet;
	        using (var user = AppModel.ReadUser())
	        {
		        inviterNotSet = string.IsNullOrEmpty(user.RawGameData.CommonData.InviterSocialId);
	        }
	        if (inviterNotSet)
	        {
		        FacebookRequest invite = null;
		        foreach (var request in invites)
		        {
			        int clusterId;
			        // Invites whose data has no parsable cluster id also qualify as inviter
			        // candidates here.
			        if (!TryGetInviteClusterId(request, out clusterId) || 
				        clusterId == AppModel.Settings.GameServer.Cluster.Id)
			        {
				        if (invite == null || request.CreationTime > invite.CreationTime)
				        {
					        invite = request;
				        }
			        }
		        }
		        if (invite != null && invite.From != null)
		        {
			        // The chosen invite is removed from the list so the overload neither keeps nor
			        // closes it; it is closed only after the inviter command succeeds.
			        invites.Remove(invite);
			        var cmd = new SetFacebookInviterCmd(invite.From.Id.ToString(CultureInfo.InvariantCulture));
			        cmd.IfOk(_ => CloseRequests(new[] { invite.Id }))
				        .Execute();
		        }
	        }

	        ProcessInvites(invites);
        }

        /// <summary>
        /// Keeps the newest invite per cluster the user is not already in, and closes the rest.
        /// Example: A (cluster 2, t=1), B (cluster 2, t=5), C (cluster 3, where the user already
        /// exists). C is closed in the first pass, A loses to B, so B becomes a FacebookInvite for
        /// cluster 2 and A and C are closed.
        /// </summary>
        private void ProcessInvites(List<FacebookRequest> invites)
        {
	        var userExistClusterIds = AppModel.Auth.GetUserClusterIds();

			// The first pass marks for closing every invite with no cluster id and every invite
			// for a cluster where the user already has an account.
			var invitesHaveToClose = new HashSet<string>(invites
				.Where(request =>
				{
					int clusterId;
					var hasClusterId = TryGetInviteClusterId(request, out clusterId);
					return !hasClusterId || userExistClusterIds.Contains(clusterId);
				})
				.Select(request => request.Id));
	        var invitesHaveToProcess = new Dictionary<int, FacebookRequest>();
	        foreach (var invite in invites)
	        {
				if (invitesHaveToClose.Contains(invite.Id)) continue;
				
		        int clusterId;
		        if (!TryGetInviteClusterId(invite, out clusterId))
		        {
					invitesHaveToClose.Add(invite.Id);
			        continue;
		        }
		        FacebookRequest inviteToProcess;
		        if (!invitesHaveToProcess.TryGetValue(clusterId, out inviteToProcess))
		        {
			        invitesHaveToProcess.Add(clusterId, invite);
		        }
		        else if (inviteToProcess.CreationTime >= invite.CreationTime)
		        {
			        invitesHaveToClose.Add(invite.Id);
		        }
		        else
		        {
					invitesHaveToProcess[clusterId] = invite;
					invitesHaveToClose.Add(inviteToProcess.Id);
				}
	        }

	        // Invites is rebuilt from scratch on each run, so invites closed earlier drop out of
	        // it.
	        Invites = new List<FacebookInvite>();
	        foreach (var invite in invitesHaveToProcess)
	        {
		        Invites.Add(new FacebookInvite(invite.Value, invite.Key));
	        }

			// An empty set makes CloseRequests return without any API call.
			CloseRequests(invitesHaveToClose.ToArray());
        }

        /// <summary>
        /// Expects exactly four '_' parts and reads the cluster from index 1; "i_5_123_invite"
        /// yields 5. Any other shape returns false with clusterId 0.
        /// </summary>
        private static bool TryGetInviteClusterId(FacebookRequest request, out int clusterId)
        {
	        clusterId = 0;
	        var parts = request.Data.Split('_');
	        if (parts.Length != 4) return false;
	        var clusterIdString = parts[1];
	        return int.TryParse(clusterIdString, out clusterId);
        }

        /// <summary>
        /// Gift data built by SendRequest has the form marker, social id, cluster, so it needs
        /// exactly three parts with the cluster at index 2. "resGift_777_3" yields 3; the bare
        /// marker fails.
        /// </summary>
        private static bool TryGetGiftsClusterId(FacebookRequest request, out int clusterId)
        {
	        clusterId = 0;
	        var parts = request.Data.Split('_');
	        if (parts.Length != 3) return false;
	        var clusterIdString = parts[2];
	        return int.TryParse(clusterIdString, out clusterId);
        }

        /// <summary>
        /// Passes on gifts for the current cluster whose sender has a note to InitializeGiftsCmd,
        /// skipping the command when none qualify. Non-matching gift requests are not closed here.
        /// </summary>
        private void ProcessGifts()
        {
	        var gifts = AccountInfo.Requests.GetByContainsData(_requestTypesData[(int) RequestType.SendResourcesGift]);
	        if (gifts.Count == 0) return;
	        
			var clientGifts = gifts
				.Where(request =>
				{
					if (request.From == null || request.Data == null) return false;
					int clusterId;
					if (TryGetGiftsClusterId(request, out clusterId))
					{
						if (clusterId == 0) clusterId++; // Fix first version gifts
						return clusterId == AppModel.Settings.GameServer.Cluster.Id;
					}
					return false;
				})
				.Select(r =>
				{
					// Senders without a note are mapped to null and filtered out just below.
					var note = Notes[r.From.Id];
					if (note == null) return null;
				return new ClientGiftRequest
				{
					RequestId = r.Id,
					CreatedTime = r.CreationTimeStr,
					From = note.Id.ToString(CultureInfo.InvariantCulture),
					FromSocialId = note.SocialId,
				};
			}).Where(g => g != null).ToList();
	        if (clientGifts.Count > 0)
	        {
		        new InitializeGiftsCmd(clientGifts).Execute();
	        }
	        
        }

        public void SendResourcesGift(string[] fbRecipients,
	                                  Action<bool, FacebookRequestResult, string> callback)
        {
	        // Silently returns without calling the callback when not logged in.
	        if (!IsLoggedIn)
		        return;
	        
	        SendPackOfGifts(0, fbRecipients, callback);
        }

        /// <summary>
        /// Sends recipients in batches of up to MaxSendingGifstCount, one after another. The next
        /// batch starts only after a successful, non-cancelled result. Intermediate batches also
        /// invoke the callback, so it fires once per batch. Example: 120 recipients go out as 0–49,
        /// 50–99 and 100–119, with three callbacks if all succeed. A cancel stops the remaining
        /// batches.
        /// </summary>
        private void SendPackOfGifts(int startIndex, string[] fbRecipients, Action<bool, FacebookRequestResult, string> callback)
        {
	        var count = Math.Min(MaxSendingGifstCount, fbRecipients.Length - startIndex);
	        // An empty recipient list, or an exhausted one, ends here without invoking the
	        // callback.
	        if (count <= 0)
		        return;
	        
	        var gifts = new string[count];
	        Array.Copy(fbRecipients, startIndex, gifts, 0, count);
	        
	        SendRequest(gifts,
	                    Localizer.Instance.Localize("common-facebook-resourcesGiftTitle"),
	                    Localizer.Instance.Localize("common-facebook-resourcesGiftMessage"),
	                    FacebookManager.RequestType.SendResourcesGift,
		                (startIndex + count >= fbRecipients.Length) ? callback : (success, result, error) =>
		                {
		                    if (success && result != null && !result.IsCancelled)
		                    {
			                    SendPackOfGifts(startIndex + count, fbRecipients, callback);
		                    }
							if (callback != null)
							{
								callback(success, result, error);
							}
		                });
        }

        /// <summary>
        /// Builds the invite payload from the current cluster and the user's social id. If the app
        /// is inactive or the social id cannot be read, the callback gets (false, null, null) and
        /// no dialog is shown.
        /// </summary>
        public void SendInvites(string[] fbRecipients = null, Action<bool, FacebookRequestResult, string> callback = null)
        {
	        if (!FB.IsLoggedIn)
		        return;

	        Log.InfoFormat("Call LoadFriends with [RecipientsCount={0}]", fbRecipients == null ? 0 : fbRecipients.Length);
	        
	        string data;
	        if (!_requestTypesData.TryGetValue((int) FacebookManager.RequestType.SendInvite, out data))
		        data = string.Empty;

	        long? userSocialId = null;
	        if (AppModel.IsActive)
	        {
		        using (var user = AppModel.ReadUserOrUseCurrent())
		        {
			        userSocialId = GameServerCredentials.TryGetSocialIdFromString(user.RawSocialData.SocialId);
		        }
	        }
	        if (userSocialId == null)
	        {
		        Log.Error("User social id == null");
		        if (callback != null)
		        {
			        callback(false, null, null);
		        }
		        return;
	        }
	        
	        // Example: cluster 5 and social id 123 give "i_5_123", then "_invite" is appended,
	        // matching the four-part shape TryGetInviteClusterId expects.
	        var payload = string.Format("{0}{1}_{2}", SocialInvitePrefix, AppModel.Settings.GameServer.Cluster.Id, userSocialId.Value);
	        if (!string.IsNullOrEmpty(data))
		        payload += "_" + data;

		    try
		    {
			    FB.AppRequest(Localizer.Instance.Localize("common-facebook-inviteFriendsMessage"),
			                  to: fbRecipients,
			                  title: Localizer.Instance.Localize("common-facebook-inviteFriendsTitle"),
			                  data: payload,
			                  callback: result =>
			                  {
				                  ProcessAppRequestResponce(
					                  result, RequestType.SendInvite.ToString(),
					                  (success, requestResult, message) =>
						                  {
							                  // The invitation bookkeeping runs before the
							                  // caller's callback and happens even when no
							                  // callback was supplied.
							                  ProcessFbInvitationResult(success, requestResult, message);
							                  if (callback != null)
							                  {
								                  callback(success, requestResult, message);
							                  }
						                  });
			                  });
		    }
		    catch (Exception ex)
		    {
			    Log.Error("Failed to show InviteFriends window", ex);
			    
			    if (callback != null)
			    {
				    callback(false, null, ex.Message);
			    }
		    }
        }

        /// <summary>
        /// Drops null and empty ids, then closes the rest in one Graph POST to "/" with the ids
        /// joined by commas. Once that succeeds, it removes them from AccountInfo.Requests.Data so
        /// later processing does not see them again.
        /// </summary>
        public void CloseRequests(string[] requestsToClose)
        {
	        if (!FB.IsLoggedIn)
				return;
	        
	        Log.InfoFormat("Call CloseRequests for {0} requests", requestsToClose == null ? 0 : requestsToClose.Length);

	        if (requestsToClose == null || requestsToClose.Length == 0)
				return;

	        requestsToClose = requestsToClose.Where(s => !string.IsNullOrEmpty(s)).ToArray();
	        if (requestsToClose.Length == 0)
				return;

	        // The Graph call is handed to AppModel.MainThread.DispatchOrEnqueue under a name
	        // instead of being made directly in this call.
	        AppModel.MainThread.DispatchOrEnqueue("FacebookManager.CloseRequests", () =>
			{
				try
				{
					var requestsIds = string.Join(",", requestsToClose);
					FB.API("/", HttpMethod.POST,
						result =>
						{
							ProcessApiResponce<Dictionary<string, bool>>(result, "CloseRequests",
								(success, info, message) =>
								{
									if (!success)
										return;

									if (AccountInfo == null || AccountInfo.Requests == null ||
									    AccountInfo.Requests.Data == null)
										return;

									foreach (var requestIdToDelete in requestsToClose)
									{
										AccountInfo.Requests.Data.RemoveAll(r => r.Id == requestIdToDelete);
									}
								});
						},
						new Dictionary<string, string>
						{
							{ "ids", requestsIds }
						});
				}
				catch (Exception ex)
				{
					Log.Error("Failed to remove requests", ex);
				}
			});
        }

        /// <summary>
        /// Resets the account, friends and notes. Invites and CanUse are left unchanged.
        /// </summary>
        public void Clear()
        {
            AccountInfo = null;
            Friends = null;
            Notes.Clear();
        }

        /// <summary>
        /// Counts only a successful, non-cancelled result with at least one recipient. It then
        /// stores the current local time, saves settings and tries to complete the send-invitation
        /// client quest.
        /// </summary>
        public void ProcessFbInvitationResult(bool success, FacebookRequestResult result, string message)
        {
	        if (!success || result == null || result.IsCancelled) return;

	        if (result.Recipients != null && result.Recipients.Count > 0)
	        {
		        AppModel.Settings.Local.SetString(FbLastInvitationDateKey, DateTime.Now.ToBinary().ToString());
		        AppModel.Settings.Local.Save();
		        
		        using (var user = AppModel.ReadUser())
		        {
			        QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.SendFbInvitation);
		        }
	        }
        }

        /// <summary>
        /// Returns true when no date is stored or the stored value does not parse. Otherwise it
        /// allows inviting once the local clock passes midnight after the last invitation.
        /// </summary>
        public bool CheckInvitationDate()
        {
	        var lastInvitationDateStr = AppModel.Settings.Local.GetString(FbLastInvitationDateKey);
	        if (string.IsNullOrEmpty(lastInvitationDateStr))
		        return true;

	        long lastInvitationDateLong;
	        if (!long.TryParse(lastInvitationDateStr, out lastInvitationDateLong))
	        {
				Log.WarnFormat("Cannot parse DateTime long from settings\nValue: '{0}'", lastInvitationDateStr);
		        return true;
	        }

	        var lastInvitationDate = DateTime.FromBinary(lastInvitationDateLong);
	        // Example: an invite sent at 15:00 on day D gives an enable time of 00:00 on D+1, so
	        // this returns true from just after that moment.
	        var enableInvitationDate = lastInvitationDate.AddDays(1).Date;
	        return DateTime.Now > enableInvitationDate;
        }

        /// <summary>
        /// Needs a login and the user_friends grant; otherwise it returns without invoking the
        /// callback. Fetches one page of up to 1000 friends. The callback runs after success, after
        /// an API failure, and when the call throws.
        /// </summary>
        private void RequestFriends(Action callback = null)
        {
			if (!FB.IsLoggedIn)
				return;

			Log.Info("Call LoadFriends");

			if (Permissions == null || !Permissions.HasPermission("user_friends"))
			{
				Log.Warn ("Unable to load friends. No 'user_friends' permission.");
				return;
			}

			try
			{
				FB.API("/me/friends?limit=1000", HttpMethod.GET,
					result =>
					{
						ProcessApiResponce<FacebookNotes>(
							result, "LoadFriends",
							(success, info, message) =>
							{
								if (info != null)
								{
									Friends = info.Data;
									Notes.Update(info.Data);
								}

								if (callback != null)
								{
									callback();
								}
							});
					},
					new Dictionary<string, string>
					{
						{ "fields", FriendsFieldsGraph }
					});
			}
			catch (Exception ex)
			{
				Log.Error("Failed to load friends", ex);
				
				if (callback != null)
				{
					callback();
				}
			}
        }

        /// <summary>
        /// Forwards the raw ids_for_business JSON, unparsed, to SetFacebookBusinessIdsCmd, and only
        /// while the app model is active. Errors are only logged.
        /// </summary>
        private void RequestBusinessIds()
        {
			FB.API("/me", HttpMethod.GET,
				result =>
				{
					if (!string.IsNullOrEmpty(result.Error))
					{
						Log.Error("Failed to RequestBusinessIds: " + result.Error);
						return;
					}

					if (!AppModel.IsActive) return;
					
					var cmd = new SetFacebookBusinessIdsCmd(result.RawResult);
					cmd.IfStarting(_ => Log.Info("SetFacebookBusinessIdsCmd command has been sent, data = " + result.RawResult))
					   .Execute();
				},
				new Dictionary<string, string>
				{
					{ "fields", "ids_for_business" }
				});
        }

        /// <summary>
        /// Stores the loaded permissions, creating an empty AccountInfo when none exists yet so
        /// Permissions has somewhere to live. The callback gets the success flag and the error
        /// text.
        /// </summary>
        private void LoadPermissions(Action<bool, string> callback)
        {
            if (!FB.IsInitialized)
                return;

            Log.Info("Call LoadPermissions");

            try
            {
	            FB.API("/me/permissions", HttpMethod.GET, 
					result =>
	                {
		                ProcessApiResponce<FacebookPermissions>(result, "LoadPermissions",
			                (success, permissions, message) =>
			                {
				                if (permissions != null)
				                {
					                if (AccountInfo == null)
					                {
						                AccountInfo = new FacebookAccountInfo();
					                }
					                AccountInfo.Permissions = permissions;
				                }

				                if (callback != null)
				                {
					                callback(success, message);
				                }
			                });
	                });
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load permissions", ex);
                
                if (callback != null)
                {
                    callback(false, ex.Message);
                }
            }
        }
        
        /// <summary>
        /// For gifts, data becomes marker, social id and cluster joined by '_' when the user has a
        /// social id. For example, social id 777 in cluster 3 gives "resGift_777_3". Without a
        /// social id the bare marker is sent, which TryGetGiftsClusterId rejects on the receiving
        /// side.
        /// </summary>
        private void SendRequest(string[] fbRecipients, string title, string message, 
			RequestType request, 
			Action<bool, FacebookRequestResult, string> callback)
        {
			Log.InfoFormat("Call SendRequest [RecipientsCount={0}] [Type={1}]", 
				fbRecipients != null ? fbRecipients.Length.ToString() : "0", request);
	        
            string openGraph;
	        _openGraphRequests.TryGetValue((int)request, out openGraph);
			
	        string data;
	        if (!_requestTypesData.TryGetValue((int) request, out data))
		        data = string.Empty;

	        if (data != string.Empty && request == RequestType.SendResourcesGift)
	        {
		        string socialId;
		        using (var user = AppModel.ReadUserOrUseCurrent())
		        {
			        socialId = user.RawSocialData.SocialId;
		        }
		        if (!string.IsNullOrEmpty(socialId))
		        {
			        data = string.Format("{0}_{1}_{2}", data, socialId, AppModel.Settings.GameServer.Cluster.Id);
		        }
	        }

			try
			{
				FB.AppRequest(message,
					OGActionType.SEND,
					openGraph,
					to: fbRecipients,
					data: data,
					title: title,
					callback: result => ProcessAppRequestResponce(result, request.ToString(), callback));
			}
			catch (Exception ex)
			{
				Log.Error(string.Format("Failed to send request [Type={0}]", request), ex);
				
				if (callback != null)
				{
					callback(false, null, ex.Message);
				}
			}
        }

		/// <summary>
		/// Shared Graph result handling. An error gives success false and null data. A non-empty
		/// body is parsed as JSON into T, and a parse failure leaves data null while success stays
		/// true. An empty body gives success true and null data. The callback always runs with
		/// result.Error, so callers test data for null rather than the flag.
		/// </summary>
		private static void ProcessApiResponce<T>(IGraphResult result, string actionName, 
			Action<bool, T, string> callback)
			where T : class
		{
			T data = null;
			var wasSuccess = true;
			if (!string.IsNullOrEmpty(result.Error))
			{
				Log.WarnFormat("Action [{0}] error: [{1}]", actionName, result.Error);
				wasSuccess = false;
			}
			else if (!string.IsNullOrEmpty(result.RawResult))
			{
				Log.InfoFormat("Action [{0}] successful: [{1}]", actionName, result.RawResult);

				try
				{
					data = result.RawResult.FromJsonStr<T>(false);
				}
				catch (Exception ex)
				{
					Log.Error(string.Format("Failed to parse responce [Type={0}]", typeof(T).Name), ex);
				}
			}
			else
			{
				Log.InfoFormat("Action [{0}] finished with empty response", actionName);
			}

			if (callback != null)
			{
				callback(wasSuccess, data, result.Error);
			}
		}

		/// <summary>
		/// Same pattern for app request dialogs. data carries the cancel flag, the parsed request
		/// id and the recipients. If parsing the To list throws, data is already created, so it
		/// reaches the callback with Recipients null.
		/// </summary>
		private static void ProcessAppRequestResponce(IAppRequestResult result, string actionName, 
			Action<bool, FacebookRequestResult, string> callback)
		{
			FacebookRequestResult data = null;
			var wasSuccess = true;
			if (!string.IsNullOrEmpty(result.Error))
			{
				Log.WarnFormat("Action [{0}] error: [{1}]", actionName, result.Error);
				wasSuccess = false;
			}
			else if (!string.IsNullOrEmpty(result.RawResult))
			{
				Log.InfoFormat("Action [{0}] successful: [{1}]", actionName, result.RawResult);

				try
				{
					data = new FacebookRequestResult
					{
					    IsCancelled = result.Cancelled
					};
					// A request id that does not parse leaves RequestId at 0.
					long.TryParse(result.RequestID, out data.RequestId);

					if (result.To != null && result.To.Any())
					{
						data.Recipients = result.To.Select(long.Parse).ToList();
					}
					else
					{
						// Used when the SDK gives no To list; recipients are recovered from the
						// raw result dictionary instead.
						data.Recipients = TryParseRecipients(result.ResultDictionary);
					}
				}
				catch (Exception ex)
				{
					Log.Error(string.Format("Failed to parse responce [Type={0}]", typeof(FacebookRequestResult).Name), ex);
				}
			}
			else
			{
				Log.InfoFormat("Action [{0}] finished with empty response", actionName);
			}

			if (callback != null)
			{
				callback(wasSuccess, data, result.Error);
			}
		}
		
	    /// <summary>
	    /// Takes every value whose text parses as a long, whatever its key. Returns null rather
	    /// than an empty list when the dictionary is null or empty or no value parses.
	    /// </summary>
	    private static List<long> TryParseRecipients(IDictionary<string, object> dictionary)
	    {
		    List<long> recipients = null;
		    if (dictionary == null || dictionary.Count == 0) return null;
            
		    foreach (var pair in dictionary)
		    {
			    long id;
			    if (!long.TryParse(pair.Value.ToString(), out id))
				    continue;

			    if (recipients == null)
			    {
				    recipients = new List<long> {id};
			    }
			    else
			    {
				    recipients.Add(id);
			    }
		    }

		    return recipients;
	    }

	    /// <summary>
	    /// Always true, so Init is gated only by the SDK's initialized state.
	    /// </summary>
	    private bool CanUseFacebook() { return true; }
    }
}
