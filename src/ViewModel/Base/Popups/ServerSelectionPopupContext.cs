/*
 * Lists the game clusters the player can pick, either for a new game or to continue. Set chooses
 * the title and description by ViewState, marks loading and runs GetClustersInfoCmd. On success,
 * StartGetNotesCmd reads the clusters from the auth model, builds one entry per usable cluster and
 * passes them to SetSegmentsInfo, which fills Servers with item contexts wired back to
 * OnItemChangeSelection. The chosen cluster lives in _selectedCluster; UpdateSelection mirrors it
 * onto the items and OnOk hands it to the caller. A failed command raises an error event whose
 * dismissal goes back to the authorization popup.
 */
using System.Collections.Generic;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Common.Events;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Settings;

namespace Assets.ViewModel.Base.Popups
{
    public class ServerSelectionPopupContext : PopupContext<ServerSelectionPopupContext.State>
    {
        public readonly StringProperty TitleText = new StringProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly BoolProperty IsClustersInfoLoading = new BoolProperty();
        public readonly ContextList<ServerSelectionItemContext> Servers = new ContextList<ServerSelectionItemContext>();

        /// <summary>
        /// Null until the user taps an item; OnOk refuses to proceed while it is null.
        /// </summary>
        private GameCluster _selectedCluster;

        public enum ViewState
        {
            NewGame,
            Countinue
        }

        public class State
        {
            public ViewState ViewState;
            public System.Action<GameCluster> OnClusterSelect;
        }

        protected override void Set()
        {
            // Without a state nothing is shown and no cluster request is made.
            if (CurrentState == null) return;

            switch (CurrentState.ViewState)
            {
                case ViewState.NewGame:
                    TitleText.SetLocalizedValue("forms-serverSelectionPopup-newGame_title");
                    DescriptionText.SetLocalizedValue("forms-serverSelectionPopup-newGame_desc");
                    break;
                case ViewState.Countinue:
                    TitleText.SetLocalizedValue("forms-serverSelectionPopup-continue_title");
                    DescriptionText.SetLocalizedValue("forms-serverSelectionPopup-continue_desc");
                    break;
            }
            IsClustersInfoLoading.Set(true);
            new GetClustersInfoCmd(false)
                .IfOk(StartGetNotesCmd)
                .IfError(cmd => OnCommandError(cmd.Tag, cmd.FaultDto))
                .Execute();
        }

        private void OnItemChangeSelection(ServerSelectionItemContext item)
        {
            // The cluster itself is stored, and UpdateSelection then marks every item so only the
            // matching one shows as selected.
            _selectedCluster = item.ClusterInfo.ServerInfo;
            UpdateSelection();
        }

        public void OnOk()
        {
            if (_selectedCluster == null)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-serverSelectionPopup-selectServerError"));
                return;
            }
            // OnOk does not close this popup itself.
            if (CurrentState.OnClusterSelect != null)
                CurrentState.OnClusterSelect(_selectedCluster);
        }


        public void OnCancel()
        {
            ClosePopup();
            AppViewModel.Popups.Open(PopupType.AuthorizationPopup);
        }

        private void UpdateSelection()
        {
            foreach (var serverSelectionItemContext in Servers)
                serverSelectionItemContext.SetIsSelected(
                    serverSelectionItemContext.ClusterInfo.ServerInfo == _selectedCluster);
        }

        private void StartGetNotesCmd()
        {
            var clusters = Model.Base.AppModel.Auth.GetClusters();
            // A null cluster list clears the loading flag and returns early.
            if (clusters == null)
            {
                IsClustersInfoLoading.Set(false);
                return;
            }
            var parameters = new List<ServerSelectionItemContext.Params>();
            // List.Sort orders the list in place by ascending Id, so the items appear in Id order.
            clusters.Sort((r,l) => r.Id.CompareTo(l.Id));

            foreach (var cluster in clusters)
            {
                Model.Base.Gameplay.Login.DeviceUser deviceUser = null;
                switch (CurrentState.ViewState)
                {
                    case ViewState.NewGame:
                        // A new game offers every cluster, paired with the guest user for that
                        // cluster.
                        deviceUser = Model.Base.AppModel.Auth.GetGuest(cluster.Id);
                        break;
                    case ViewState.Countinue:
                        deviceUser = Model.Base.AppModel.Auth.GetDeviceUser(cluster.Id);
                        // Continuing lists only clusters that have a device user; the rest are
                        // skipped.
                        if (deviceUser == null)
                            continue;
                        break;
                }
                parameters.Add(new ServerSelectionItemContext.Params
                {
                    ServerInfo = cluster,
                    DeviceUser = deviceUser
                });
            }
            // Runs once after the loop, so the list is set and loading cleared even with no
            // matching clusters.
            SetSegmentsInfo(parameters);
        }

        private void SetSegmentsInfo(IEnumerable<ServerSelectionItemContext.Params> servers)
        {
            IsClustersInfoLoading.Set(false);
            // Loading is cleared before the list is filled. The factory creates item contexts
            // subscribed to OnItemChangeSelection, so tapping any item updates the shared
            // selection.
            Servers.GetSetter(servers).Set<ServerSelectionItemContext>(() =>
            {
                var google = new ServerSelectionItemContext();
                google.OnSelection += OnItemChangeSelection;
                return google;
            });
        }

        private void OnCommandError(string tag, Assets.Model.Base.Network.GameServer.Dto.FaultDto faultDto)
        {
            var eventData = new GlobalEventAuthCmdError
            {
                Tag = tag,
                FaultDto = faultDto,
                Message = Model.Base.AppModel.Errors.GetMessage(faultDto, ErrorSource.Auth),
                NativePopup = Model.Base.AppModel.Errors.NeedNativePopup(faultDto, ErrorSource.Auth),
                Buttons = ErrorDialogResult.Ok,
                ResultProcessingAction = r => OnCancel(),
            };
            // The event is queued for dispatch rather than handled here.
            StaticEvent.DispatchEnqueue(eventData);
        }
    }
}
