/*
 * Stores one user's sector: its name, avatar, scene and lists of user ids tied to building repairs
 * and deletions. Update merges a newer copy into this instance and sends a notification for each
 * changed name or avatar. It refreshes the user notes, merges the scene, and then refreshes the
 * sector's getters. CalcHash folds most fields into one value. GetNextEvent scans the scene for a
 * building whose construction has finished.
 */
using System;
using System.Collections.Generic;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Normalization;
using Json;

namespace Assets.Model.Base.Gameplay.SectorScene
{
	public class Sector : INormalizable, IUpdatable<Sector>
	{
		[JsonAttribute("i")]
		public string Name;

		[JsonAttribute("a")]
		public string Avatar;

		[JsonAttribute("s")]
		public Scene SectorScene;

		[JsonAttribute("f")]
		public List<long> BuildingRepairedByUserIds;

		[JsonAttribute("o")]
		public List<long> BuildingRepairedForUserIds;

		[JsonAttribute("r")]
		public List<long> BuildingsDeletedByUserTypeIds;

		[JsonAttribute("c")]
		public long LastResourceBuildingClickId;

		public void Update(UserEditContext user, Sector sector)
		{
			// Both updates are stored in variables before testing, so each field changes even when
			// the other one has already changed.
			var nameChanged = UpdatableUtils.Update(ref Name, sector.Name);
			var avatarChanged = UpdatableUtils.Update(ref Avatar, sector.Avatar);

			if (nameChanged)
			{
				user.Notifications.NickChanged();
			}

			if (avatarChanged)
			{
				user.Notifications.AvatarChanged();
			}

			// Notes and the info-changed queue are touched once, even when both the name and the
			// avatar changed.
			if (nameChanged || avatarChanged)
			{
				AppModel.UserNotes.Update(user.Id, Name, Avatar);
				user.Sector.OnUserInfoChanged.Enqueue();
			}

			UpdatableUtils.Update(user, ref SectorScene, sector.SectorScene, null);
			// These lists and the click id are assigned straight from the incoming sector, so this
			// instance shares its list references.
			BuildingRepairedByUserIds = sector.BuildingRepairedByUserIds;
			BuildingRepairedForUserIds = sector.BuildingRepairedForUserIds;
			BuildingsDeletedByUserTypeIds = sector.BuildingsDeletedByUserTypeIds;
			LastResourceBuildingClickId = sector.LastResourceBuildingClickId;

			// Runs last, so the getters see every field after the merge.
			user.Sector.UpdateGetters();
		}

		public int CalcHash()
		{
			var hash = Name == null ? 0 : Name.GetHashCode();
			// Each step multiplies the running hash by 397 and XORs the next field, so the order
			// of fields affects the result; a null field adds 0.
			hash = (hash * 397) ^ LastResourceBuildingClickId.GetHashCode();
			hash = (hash * 397) ^ (SectorScene == null ? 0 : SectorScene.CalcHash());
			hash = (hash * 397) ^ (BuildingRepairedByUserIds == null ? 0 : UpdatableUtils.CalcHash(BuildingRepairedByUserIds, null));
			hash = (hash * 397) ^ (BuildingRepairedForUserIds == null ? 0 : UpdatableUtils.CalcHash(BuildingRepairedForUserIds, null));
			hash = (hash * 397) ^ (BuildingsDeletedByUserTypeIds == null ? 0 : UpdatableUtils.CalcHash(BuildingsDeletedByUserTypeIds, null));

			return hash;
		}


		public INEvent GetNextEvent(UserEditContext user, DateTime time)
		{
			var nextFinishedBuilding = GetNextFinishedBuilding(ref time);
			// time was narrowed by reference, so the event carries the chosen building's own
			// finish time, not the time asked for.
			return nextFinishedBuilding == null ? null : new NEventBuildingFinished(nextFinishedBuilding, time);
		}

		/// <summary>
		/// Every accepted building lowers time to its finish time, so the result has the earliest
		/// finish at or before the given time. For finish times 5, 3, 4 and a time of 10, the times
		/// go 10 to 5 to 3, and 4 is skipped. On equal times, the later object in the list wins.
		/// </summary>
		private SceneObject GetNextFinishedBuilding(ref DateTime time)
		{
			SceneObject found = null;
			foreach (var building in SectorScene.SceneObjects)
			{
				if (building.BuildingInfo == null) continue;
				var t = building.ConstructionInfo.ConstructionFinishTime;
				if (t == null || t > time)
					continue;
				found = building;
				time = t.Value;
			}

			return found;
		}
	}
}
