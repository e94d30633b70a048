using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Misc;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.CommandCenter.Locations;
using Assets.ViewModel.Base.Forms.MailFriends;
using Assets.ViewModel.Nords.Forms.CommandCenter;
using Xunit;
using static Game.Tests.Sector.Server;

namespace Game.Tests.Sector
{
    /// <summary>J25: the contacts (the mail friends form) list the player marked a favourite in the notes popup; the command center's mines tab lists the player's own mine.</summary>
    public class CommandCenterTests
    {
        [Fact]
        public void J25_AFavouriteStandsInTheContactsAndTheOwnMineInTheCommandCenter()
        {
            Play(() =>
            {
                var contacts = new MailFriendsContext();
                var mines = (LocationsContext)new NordsCommandCenterContext().Tabs[(int)CommandCenterContext.Tab.Mines];
                using (var user = AppModel.EditUser()) user.KnownUsers.MarkFavoriteUser(user, 2001, FavoriteUserTypeId.Robbery, "rich target");
                ((IContext)contacts).Enable();
                ((IContext)mines).Enable();
                // The queue a frame refreshes the enabled contexts from; the mines come with the GetOwnLocations reply.
                Main.Until(() => AppViewModel.RefreshQueue.TryRefresh() && contacts.ContactsList.Any(c => c.IsFavoriteUser && (string)c.Comment == "rich target")
                    && mines.LocationsList.Any(l => l.IsUserOwner));
            });
        }

        /// <summary>J23, J25: the caravan capacity boost and the extra favourite places bought for black crystals are kept at the server: a new sign-in brings them back.</summary>
        [Fact]
        public void J25_BoughtFavouritePlacesAndCaravanCapacityStayAfterANewSignIn()
        {
            Main.AtServer(port =>
            {
                Exec(new BuyCaravansCapacityBoostCmd(CaravansCapacityBoostTypeId.BoostValue1));
                Exec(new BuyExtraFavoriteUsersCmd(ExtraFavoriteUsersBoostTypeId.BoostValue1));
                Main.SignInAt(port);
                using (var user = AppModel.ReadUser())
                {
                    Assert.Equal(1100, user.Units.CaravanCapacity);
                    Assert.Equal(25, user.KnownUsers.FavoriteUsersCurrentLimit);
                    Assert.Equal(20, user.Resources.Raw.BlackCrystals);
                }
            });
        }
    }
}
