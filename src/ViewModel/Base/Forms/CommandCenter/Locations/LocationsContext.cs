/*
 * Keeps the list of mine locations the user occupies, refreshed whenever the user's locations
 * change. Each refresh finds occupied location ids that are missing from the location cache and
 * requests them from the server; a successful reply marks the context dirty, which brings another
 * refresh with the filled cache. The list shows only cached, occupied locations that have mine
 * data, sorted by id.
 */
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;

namespace Assets.ViewModel.Base.Forms.CommandCenter.Locations
{
	public class LocationsContext : RefreshableContext
	{
		public readonly Collection<LocationItemContext> LocationsList = new Collection<LocationItemContext>();

		public readonly BoolProperty IsEmpty = new BoolProperty();

		public readonly BoolProperty IsLoading = new BoolProperty();


		protected override void Subscribe(UserReadContext user)
		{
			Subscriber.Enable(user.Locations.LocationsChanged);
		}

		protected override void Refresh(UserReadContext user)
		{
			var isSent = false;

			var occupiedLocations = user.Units.FindInOccupatedLocationUnits();
			var cache = user.Locations.CachedLocations;

			// With no cache every occupied id is requested. Otherwise the Aggregate builds a list
			// only for ids not found in the cache and stays null when none are missing.
			var needRequestIds = cache == null
				? occupiedLocations.Keys.ToList()
				: occupiedLocations.Keys.Aggregate(
					null as System.Collections.Generic.List<long>,
					(list, ownedLocaltion) =>
					{
						if (cache.Find(l => l.Id == ownedLocaltion) == null)
						{
							if (list == null)
							{
								list = new System.Collections.Generic.List<long>();
							}
							list.Add(ownedLocaltion);
						}
						return list;
					});
			if (needRequestIds != null && needRequestIds.Count > 0)
			{
				new GetOwnLocationsCmd(needRequestIds).IfOk(cmd => MarkAsDirty()).Execute();
				isSent = true;
			}

			LocationsList.Set(
				from location in user.Locations.CachedLocations ?? Enumerable.Empty<Location>()
				where occupiedLocations.ContainsKey(location.Id) && location.GameData.MineData != null
				orderby location.Id
				select ContextUtils.Make<LocationItemContext, Location>(user, location).SetUnitIdToOpen(
					occupiedLocations[location.Id].UnitId));

			// An empty list counts as loading while a request is pending, and as empty only when
			// nothing was requested.
			IsLoading.Set((LocationsList.Count == 0 && isSent));
			IsEmpty.Set((LocationsList.Count == 0 && !isSent));
		}
	}
}
