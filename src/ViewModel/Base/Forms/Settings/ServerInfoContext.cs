/*
 * Fills the display properties for one game server cluster and, when given, the player's note on
 * that server. The parameterless Set looks up the current cluster and the current user's note. The
 * two-argument overload lets a caller such as a server list item pass any cluster with or without
 * a note. It can also list Facebook invites and open the settings form on the server settings
 * sub-tab.
 */
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Settings;
using Assets.Model.Base.Gameplay.Users.Notes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.Settings
{
    public class ServerInfoContext : SimpleContext
    {
        public readonly IntProperty ServerNumber = new IntProperty();
        public readonly StringProperty ServerName = new StringProperty();
        public readonly StringProperty ServerLocalName = new StringProperty();
        public readonly StringProperty ServerPopulation = new StringProperty();
        public readonly IntProperty ServerPoupulationTypeId = new IntProperty();
        public readonly BoolProperty IsUserExist = new BoolProperty();
        public readonly UserNoteContext User = new UserNoteContext();
        public readonly BoolProperty UserHasAlliance = new BoolProperty();
        public readonly Collection<InvitationItemContext> Invitations = new Collection<InvitationItemContext>();

        /// <summary>
        /// With no current cluster id, nothing is changed. If no listed cluster matches, the
        /// overload receives null and also changes nothing, so the previous values stay shown.
        /// </summary>
        public void Set()
        {
            var clusterId = AppModel.Auth.GetCurrentClusterId();
            if (clusterId == null)
                return;

            var servers = AppModel.Auth.GetClusters();

            Set(servers.FirstOrDefault(c => c.Id == clusterId && clusterId != null), AppModel.UserNotes[AppModel.UserId]);
        }

        /// <summary>
        /// A null cluster or null details leaves every property as it was. A note fills the user
        /// block for this cluster's id and the alliance flag; without one the user block is
        /// cleared.
        /// </summary>
        public void Set(Model.Base.Common.Settings.GameCluster serverInfo, UserNote note = null)
        {
            if (serverInfo == null || serverInfo.Details == null)
                return;

            ServerName.Set(serverInfo.Details.Name);
            ServerNumber.Set(serverInfo.Id);
            ServerLocalName.Set(serverInfo.Details.Locale);
            ServerPopulation.Set(serverInfo.Details.GetLocalizedPopulation());
            ServerPoupulationTypeId.Set(serverInfo.Details.Population);
            if (note != null)
            {
                IsUserExist.Set(true);
                User.SetStatic(note, serverInfo.Id);
                UserHasAlliance.Set(note.AllianceId != null);
            }
            else
            {
                IsUserExist.Set(false);
                User.Set(null);
                UserHasAlliance.Set(false);
            }
        }

        public void SetInvitesList()
        {
            // Without a Facebook connection, the invitations collection keeps whatever it last
            // held.
            if (!AppViewModel.Facebook.IsConnected)
                return;
            Invitations.Set(AppModel.Social.Facebook.Invites);
        }

        /// <summary>
        /// This opens the settings form two levels deep: first the VariaSettings tab, then its
        /// ServerSettings sub-tab.
        /// </summary>
        public void OpenSettings()
        {
            var state = new SettingsContext.State(){TabToOpen = SettingsContext.Tab.VariaSettings};
            var settingsState = new VariaSettingsContext.State(){TabToOpen = VariaSettingsContext.Tab.ServerSettings};
            state.VariaSettingsState = settingsState;
            AppViewModel.Forms.Open(FormType.SettingsForm, state);
        }
    }
}
