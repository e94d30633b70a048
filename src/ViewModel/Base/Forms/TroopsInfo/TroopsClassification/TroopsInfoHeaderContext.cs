/*
 * Fills a troops-info header with a name, map coordinates, owner text, an avatar and an order
 * index, all held as bindable properties. Set picks one of two SetHeaderInfo overloads by filter
 * category. One shows only the owner's user note; the other looks up the target by map object type
 * and target id. Set then works out the order index on its own. Each call overwrites the
 * properties, but an early return leaves the earlier values in place.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
	public class TroopsInfoHeaderContext : SimpleContext
	{
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty OwnerText = new StringProperty();
		public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();
		public readonly IntProperty TroopsOrderIdIndex = new IntProperty();

		/// <summary>
		/// Categories for which the header describes the owner rather than the target; Set sends
		/// these to the owner-only overload.
		/// </summary>
		private readonly TroopsFilterCategories[] _filtersWithOwnerShown = new[]
		{
			TroopsFilterCategories.AllyUnit,
			TroopsFilterCategories.AllyUnitInEmitter
		};

		public struct Params
		{
			public TroopsFilterHelper.FilterSettings TroopsData;
			public TroopsOrderId OrderId;
			public Action LoadLocations;
			public TroopsFilterCategories FilterCategory;
		}

		public void Set(UserReadContext user, Params data)
		{
			var filterSettings = data.TroopsData;

			// With no target nothing is updated, not even TroopsOrderIdIndex.
			if (filterSettings.TargetId == null) return;

			if (_filtersWithOwnerShown.Contains(data.FilterCategory))
				SetHeaderInfo(filterSettings.OwnerId);
			else
				SetHeaderInfo(user, filterSettings.MapObjTypeId, filterSettings.TargetId.Value, data.LoadLocations, filterSettings.OwnerId);

			var unit = filterSettings.UnitId == null ? null : user.Units.GetUnit(filterSettings.UnitId.Value);
			// A unit that resolves gives the index from the unit itself. Otherwise it comes from
			// the order id, which also happens when UnitId is set but GetUnit returns null.
			var unitOrderIdIndex = unit == null ? UnitHelper.GetOrderIdIndex(data.OrderId) : UnitHelper.GetUnitOrderIdIndex(unit);
			TroopsOrderIdIndex.Set((int)unitOrderIdIndex);
		}

		private void SetHeaderInfo(UserReadContext user, MapObjectTypeId mapObjTypeId, long targetId, Action loadLocations, long? ownerId)
		{
			string name = string.Empty;
			MapPos pos = null;

			switch (mapObjTypeId)
			{
				case MapObjectTypeId.UserOrLocation:
					// Negative ids denote locations, so -15 is looked up as location 15.
					if (targetId < 0)
					{
						var location = AppModel.LocationNotes[Math.Abs(targetId)];
						if (location == null)
						{
							// The location note is not there yet, so the caller is asked to load
							// it and the header is left unchanged.
							if (loadLocations != null) loadLocations();
							return;
						}

						name = location.Name;
						pos = location.MapPos;
						AvatarContext.Set(location);
					}
					else
					{
						// When the target is the current user and an owner is known, the owner's
						// note is shown instead.
						targetId = targetId == AppModel.UserId && ownerId != null ? ownerId.Value : targetId;
						var userNote = AppModel.UserNotes[targetId];
						if (userNote == null) return;

						name = userNote.SectorName;
						pos = userNote.MapPos;
						AvatarContext.Set(userNote);
					}
					break;
				case MapObjectTypeId.RaidLocation:
					var raid = user.Raids[targetId];
					if (raid == null) return;

					name = raid.Type.Name;
					pos = raid.MapPos;
					AvatarContext.Set(raid);
					break;
			}

			// Map object types other than the two handled cases reach here with an empty name and
			// no position, which gives "x: ??; y: ??".
			Name.Set(name);
			OwnerText.Set(ownerId == null ? string.Empty : UnitHelper.GetUnitOwnerText(ownerId.Value));
			MapPos.Set(string.Format(pos == null ? "x: ??; y: ??" : string.Format("x: {0}; y: {1}", pos.X, pos.Y)));
		}

		private void SetHeaderInfo(long? ownerId)
		{
			if (ownerId != null)
			{
				var userNote = AppModel.UserNotes[ownerId.Value];

				if (userNote == null) return;

				var pos = userNote.MapPos;

				AvatarContext.Set(userNote);
				Name.Set(userNote.SectorName);
				OwnerText.Set(UnitHelper.GetUnitOwnerText(ownerId.Value));
				MapPos.Set(string.Format(pos == null ? "x: ??; y: ??" : string.Format("x: {0}; y: {1}", pos.X, pos.Y)));
			}
			else
			{
				// Without an owner the text fields are blanked, and the avatar keeps its previous
				// value.
				Name.Set(string.Empty);
				OwnerText.Set(string.Empty);
				MapPos.Set(string.Empty);
			}
		}
	}
}
