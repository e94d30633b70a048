/*
 * One row in the server selection list. Set fills the row for a cluster and marks whether it is
 * the server currently in use. When a device user exists for that cluster, it shows which
 * credentials that user has and loads their note from that cluster without waiting, reporting
 * progress through IsInLoading and IsLoadingFailed. OnClick hands the row to its owner's
 * OnSelection callback. SwithToServer opens the server switching popup with the cluster and
 * whatever note has been loaded.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class ServerSelectionItemContext : SimpleContext, ISettableContext<ServerSelectionItemContext.Params>
    {
        /// <summary>
        /// The owning list sets this callback, and OnClick passes this item to it.
        /// </summary>
        public Action<ServerSelectionItemContext> OnSelection;

        public readonly BoolProperty IsSelected = new BoolProperty();
        public readonly BoolProperty IsCurrentServer = new BoolProperty();
        public readonly ServerInfoContext ServerInfo = new ServerInfoContext();
        public readonly BoolProperty IsInLoading = new BoolProperty();
        public readonly BoolProperty IsLoadingFailed = new BoolProperty();
        public readonly BoolProperty UserHasFacebook = new BoolProperty();
        public readonly BoolProperty UserHasBraredexId = new BoolProperty();
        public readonly BoolProperty UserHasViber = new BoolProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        public Params ClusterInfo { get; private set; }

        private UserNote _userNote;
        private GameCluster _serverInfo;

        public void Set(Params data)
        {
            _serverInfo = data.ServerInfo;
            // With no cluster configured, -1 is compared, so a cluster with Id 3, for example, is
            // not marked current.
            var currentServerId = AppModel.Settings.GameServer.Cluster == null ? -1 : AppModel.Settings.GameServer.Cluster.Id;
            var isCurrentServer = data.ServerInfo.Id == currentServerId;
            IsCurrentServer.Set(isCurrentServer);
            ButtonText.SetLocalizedValue(!isCurrentServer ? "forms-settings-serverSelection-button-switchToServer" : "forms-settings-serverSelection-button-currentServer");
            ServerInfo.Set(data.ServerInfo);
            ClusterInfo = data;

            if (data.DeviceUser != null)
            {
                UserHasFacebook.Set(data.DeviceUser.FacebookCredentials != null);
                UserHasBraredexId.Set(data.DeviceUser.GlobalCredentials != null);
                // When Viber is unavailable, UserHasViber keeps its previous value.
                if (AppViewModel.Viber.IsAvailable)
                    UserHasViber.Set(data.DeviceUser.ViberCredentials != null);
            }
            else
            {
                // Without a device user for this cluster, no note is requested and both loading
                // flags are cleared.
                IsInLoading.Set(false);
                IsLoadingFailed.Set(false);
                return;
            }

            // The note is cleared before the request, so a failed load leaves SwithToServer with
            // no note.
            _userNote = null;
            IsLoadingFailed.Set(false);
            // The note for this device user is later matched by the social id built from their
            // credentials id.
            var socialId = AuthManager.CreateSocialId(data.DeviceUser.Credentials.Id);
            var cmd = new Model.Base.Gameplay.Users.Notes.UserGetNotesCmd(new[] { socialId }, isCurrentServer);
            // The request goes to this row's cluster, ignores the session and shows no error
            // popup. Failures appear only through IsLoadingFailed.
            cmd.SetCluster(data.ServerInfo).IgnoreSession().DisableErrorPopup().IfStarting(() => IsInLoading.Set(true))
                .IfFinished(() => IsInLoading.Set(false))
                .IfOk(gameCmd =>
                {
                    var notesCmd = (Model.Base.Gameplay.Users.Notes.UserGetNotesCmd) gameCmd;
                    var result = notesCmd.Response.Dto;
                    // A missing response, a missing note list, or no note with this social id all
                    // set the failure flag. Only a found note refills ServerInfo with that note.
                    if (result == null || result.Notes == null)
                    {
                        OnError();
                        return;
                    }
                    _userNote = result.Notes.Find(n => n.SocialId == socialId);
                    if (_userNote == null)
                    {
                        OnError();
                        return;
                    }
                    this.ServerInfo.Set(data.ServerInfo, _userNote);
                })
                .IfError(OnError)
                .Execute();
        }

        private void OnError()
        {
            IsLoadingFailed.Set(true);
        }

        /// <summary>
        /// The note may still be null here if loading is unfinished, failed, or was never started.
        /// </summary>
        public void SwithToServer()
        {
            if (_serverInfo == null)
                return;

            AppViewModel.Popups.Open(PopupType.ServerSwitchingPopup, new ServerSwitchingPopupContext.State
                {
                    Note = _userNote, 
                    ServerInfo = _serverInfo
                });
        }
        public void SetIsSelected(bool selected)
        {
            IsSelected.Set(selected);
        }
        
        public void OnClick()
        {
            if (OnSelection != null)
                OnSelection(this);
        }

        /// <summary>
        /// Holds a cluster and the device user recorded for it. DeviceUser may be null.
        /// </summary>
        public struct Params
        {
            public GameCluster ServerInfo;
            public DeviceUser DeviceUser;
        }
    }
}
