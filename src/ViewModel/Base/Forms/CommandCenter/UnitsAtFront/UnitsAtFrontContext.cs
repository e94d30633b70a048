/*
 * Lists the user's troop units that are in other sectors. If the user is in an alliance, Subscribe
 * also starts a load of the locations for the alliance's occupied towers. While any load runs,
 * IsLoading is true and Refresh returns at once without changing the list. When a load finishes,
 * MarkAsDirty queues a rebuild with the new data. LoadLocations is passed to each row so a row can
 * start a general location load through the same loading flag.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;

namespace Assets.ViewModel.Base.Forms.CommandCenter.UnitsAtFront
{
	public class UnitsAtFrontContext : RefreshableContext
	{
		#region properties

		public readonly Collection<TroopInSectorItemContext> UnitsAtFrontList = new Collection<TroopInSectorItemContext>();

		public readonly BoolProperty IsEmpty = new BoolProperty();
		public readonly BoolProperty IsLoading = new BoolProperty();
		
		#endregion

		#region constructors

		public UnitsAtFrontContext()
		{
		}

		#endregion

		#region refreshing

		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Units.OnUnitAdded);
			Subscriber.Enable(user.Units.OnUnitRemoved);
			Subscriber.Enable(user.Units.OnUnitStateChanged);

			// The own-locations load starts only for users with an alliance id.
			if (user.Alliance.UserAllianceId != null)
			{
				this.LoadOwnLocations(user);
			}
		}

	    protected override void Refresh(UserReadContext user)
		{
            // Skipping here keeps the list as it was while locations are loading; the finish
            // callbacks mark the context dirty to rebuild it.
            if (this.IsLoading)
            {
                return;
            }

	        var units = user.Units.GetUnits(UnitFilterTypeId.Troops, UnitFilterStateId.InOtherSector, UnitFilterOwnerId.ThisUser, TroopsOrderId.All);	        
			// Rows use the ThisUserInOtherSector filter, so a click on a row that has a unit opens
			// the troop-sending form.
			this.UnitsAtFrontList.Set(UnitHelper.CreateAllyUnitsList(user, units, TroopsFilterCategories.ThisUserInOtherSector, this.LoadLocations, true, true));
            // Read after the list is set, so it reflects the rows just built.
            this.IsEmpty.Set(this.UnitsAtFrontList.Count == 0);
		}
		#endregion

		#region other own locations

		private void LoadOwnLocations(UserReadContext user)
		{
			var ids = user.Alliance.Towers.OccupiedTowerIds;
			// With no occupied towers no command runs and IsLoading is left as it is.
			if (ids == null || ids.Count == 0)
			{
				return;
			}
			var command = new GetOwnLocationsCmd(ids);
			// IsLoading goes true when the command starts and false when it finishes, before the
			// context is marked dirty.
			command.IfStarting(cmd => this.IsLoading.Set(true)).IfFinished(cmd =>
			{
                this.IsLoading.Set(false);
                MarkAsDirty();
			}).Execute();
		}

		private void LoadLocations()
		{
			// Starts without arguments and uses the same loading and dirty steps as the
			// own-locations load.
			var command = new GetLocationsCmd();
			command.IfStarting(cmd => this.IsLoading.Set(true)).IfFinished(cmd =>
				{
					this.IsLoading.Set(false);
                    MarkAsDirty();
                }).Execute();
		}

		#endregion
	}
}
