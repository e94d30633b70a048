using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.CommandCenter.Contacts;
using Assets.ViewModel.Nords.Forms.CommandCenter;
using Xunit;
using static Game.Tests.Sector.Server;

namespace Game.Tests.Sector
{
    /// <summary>J25: the command center's contacts tab lists the player marked a favourite in the notes popup (issue 23).</summary>
    public class CommandCenterTests
    {
        [Fact]
        public void J25_AFavouriteStandsInTheCommandCentersContacts()
        {
            Play(() =>
            {
                var contacts = (ContactsContext)new NordsCommandCenterContext().Tabs[(int)CommandCenterContext.Tab.Contacts];
                using (var user = AppModel.EditUser()) user.KnownUsers.MarkFavoriteUser(user, 2001, FavoriteUserTypeId.Robbery, "rich target");
                ((IContext)contacts).Enable();
                // The queue a frame refreshes the enabled contexts from.
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && contacts.ContactsList.Any(c => c.IsFavoriteUser && (string)c.Comment == "rich target"));
            });
        }
    }
}
