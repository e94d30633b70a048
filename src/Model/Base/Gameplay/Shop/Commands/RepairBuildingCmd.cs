/*
 * Repairs a broken building by starting a timed construction period on it. The constructor checks
 * that the referenced object is a building and stores its id as the input. Validate rejects a
 * missing or non-broken building. PreEdit sets a local start time and a finish time offset by the
 * level's repair seconds. Edit overwrites both times with the output's dates and queues the
 * construction-started event. Undo clears both times and queues the construction-finished event,
 * and each of these three steps then refreshes workers and buying.
 */
using System;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public class RepairBuildingCmd: UserEditCmd<RepairBuildingCmd.Input, RepairBuildingCmd.Output>
	{
		/// <summary>
		/// Kept as a reference and resolved again against each step's context, instead of holding
		/// one object across steps.
		/// </summary>
		private UserRef<SceneObject> _buildingRef;
		public RepairBuildingCmd(UserRef<SceneObject> buildingRef)
		{
			EventCategory = EventCategory.Buildings;
			_buildingRef = buildingRef;
			using (var user = AppModel.ReadUser())
			{
				var building = buildingRef.Get(user);
				// The check runs before Init, so a non-building throws ArgumentException and the
				// command is never initialized.
				if (!building.IsBuilding) throw new ArgumentException("!IsBuilding");

				Init("RepairBuilding", new Input {BuildingId = building.Id});
			}
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			var building = _buildingRef.Get(user);
			if (building == null)
				throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Building not found");
			// Both must hold: the type must allow breaking and this instance must be flagged
			// broken.
			if (!building.Type.BuildingInfo.CanBeBroken || !building.BuildingInfo.Broken)
				throw new ClientLogicException(ErrorCode.Sector_BuildingIsNotBroken, "Building is not broken");
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			//start construction
			var building = _buildingRef.Get(user);
			var timestamp = AppModel.ServerTime.UtcNow;
			building.ConstructionInfo.ConstructionStartTime = timestamp;
			// Example: with 60 repair seconds at the building's current level, the finish time is
			// the start time plus one minute.
			building.ConstructionInfo.ConstructionFinishTime = timestamp
				+ TimeSpan.FromSeconds(building.Type.BuildingInfo.GetLevelInfo(building.Level).RepairSeconds.Value);

			user.Workers.Update();
			user.Buying.Update();
		}

		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			//write construction dates given by server
			var building = _buildingRef.Get(user);
			building.ConstructionInfo.ConstructionStartTime = output.ConstructionStartTime;
			building.ConstructionInfo.ConstructionFinishTime = output.ConstructionFinishTime;
			building.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();

			user.Workers.Update();
			user.Buying.Update();
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			var building = _buildingRef.Get(user);
			building.ConstructionInfo.ConstructionStartTime = null;
			building.ConstructionInfo.ConstructionFinishTime = null;
			building.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();

			user.Workers.Update();
			user.Buying.Update();
			return false;
		}

		public class Input
		{
			[Json("i")]
			public long BuildingId;
		}
		public class Output
		{
			[Json("s")]
			public DateTime ConstructionStartTime;
			[Json("f")]
			public DateTime ConstructionFinishTime;
		}
	}
}
