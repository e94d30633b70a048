/*
 * Offers a switch to another game cluster. Set shows the target cluster with its note, and Click
 * records an explicit login to that cluster, requests a login restart and closes the popup. When
 * the state has no ServerInfo, both do nothing.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Login;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Forms.Settings;

namespace Assets.ViewModel.Base.Popups
{
    public class ServerSwitchingPopupContext : PopupContext<ServerSwitchingPopupContext.State>
    {
        public readonly ServerInfoContext ServerInfo = new ServerInfoContext();

        protected override void Set()
        {
            if (CurrentState.ServerInfo == null) return;
            ServerInfo.Set(CurrentState.ServerInfo, CurrentState.Note);
        }

        public void Click()
        {
            if (CurrentState.ServerInfo == null) return;
            // The explicit login is recorded before the restart is requested.
            AppModel.Auth.ExplicitLogin = ExplicitLogin.Cluster(CurrentState.ServerInfo.Id);
            AppViewModel.Login.RequestRestart();
            OnClose();
        }

        public void OnClose()
        {
            Close(false);
        }

        public class State
        {
            public UserNote Note;
            public GameCluster ServerInfo;
        }
    }
}
