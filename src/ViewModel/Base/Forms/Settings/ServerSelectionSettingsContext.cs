/*
 * On each refresh, requests the clusters from the server. When the command finishes, it rebuilds
 * the server list, one item per cluster sorted by id, each paired with that cluster's device user.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Login.Commands;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class ServerSelectionSettingsContext : RefreshableContext
    {
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly Collection<ServerSelectionItemContext> ServersList = new Collection<ServerSelectionItemContext>();

        protected override void Refresh(UserReadContext user)
        {
            LoadClusters();
        }

        private void LoadClusters()
        {
            IsLoading.Set(true);
            var getClustersInfo = new GetClustersInfoCmd(true);
            // FillServers runs when the command finishes, whether it succeeded or failed, and
            // reads the clusters kept by Auth.
            getClustersInfo
                .IfFinished(FillServers)
                .Execute();

        }

        private void FillServers()
        {
            // Loading is cleared before the null check, so a missing list still ends the loading
            // state.
            IsLoading.Set(false);
            var servers = AppModel.Auth.GetClusters();
            if (servers == null)
                return;

            // Sorts in place in ascending id order, for example 5, 2, 9 becomes 2, 5, 9.
            servers.Sort((r, l) => r.Id.CompareTo(l.Id));
            ServersList.Set(servers.Select(c => new ServerSelectionItemContext.Params {ServerInfo = c, DeviceUser = AppModel.Auth.GetDeviceUser(c.Id)}));
        }
    }
}
