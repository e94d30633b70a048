/*
 * Upgrades a robot to a type that comes later in the static robot upgrade list. Validate checks
 * the robot and both types. It charges the new type's level-1 price minus the current price and
 * caches the robot, both types and that price in fields. The later steps read those fields, so
 * Validate must run first. PreEdit swaps the type, resets the level, starts a construction period
 * and deducts the price. Edit applies the returned robot and corrects the charge. Undo restores
 * the type and level, clears the construction times and refunds the deducted price.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjects.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;

namespace Assets.Model.Base.Gameplay.Shop.Commands
{
	public class UpgradeRobotCmd: UserEditCmd<UpgradeRobotCmd.Input, UpgradeRobotCmd.Otuput>
	{
		/// <summary>
		/// These fields are filled by Validate and by PreEdit, not by the constructor.
		/// </summary>
		private SceneObject _robot;
		private SceneObjectType _existingSot;
		private SceneObjectType _newSot;
		private Resources _price;
		private int _prevLevel;

		public UpgradeRobotCmd(UserRef<SceneObject> robot, int newRobotType)
		{
			EventCategory = EventCategory.Buildings;
			using (var user = AppModel.ReadUserOrUseCurrent())
				Init("UpgradeRobot", new Input
				{
					UpgradingRobotId = robot.Get(user).Id,
					NewRobotTypeId =  newRobotType
				});
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			_robot = user.Sector.GetBuilding(input.UpgradingRobotId);
			if(_robot.GraphicsInfo != null && _robot.GraphicsInfo.IsHidden)
				throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

			_existingSot = _robot.Type;
			_newSot = StaticData.GetObjectType(input.NewRobotTypeId);

			if(_existingSot.SaleableInfo == null)
				throw new ClientLogicException(ErrorCode.Shop_ObjectCannotBeBought, "Object cannot be bought");
			// A negative id is rejected, and the robot must sit at its type's last level. Example:
			// with three level infos, only a level-3 robot passes.
			if (_robot.Id < 0 || _robot.Level != _existingSot.SaleableInfo.LevelInfos.Length)
				throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");
			if (_existingSot.BuildingInfo != null && _existingSot.BuildingInfo.CanBeBroken && _robot.BuildingInfo.Broken)
				throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

			var upgradeList = StaticData.Current.RobotUpgradeList;
			if (upgradeList == null)
				throw new ClientLogicException(ErrorCode.Generic_FunctionalityIsDisabled, "Functionality Is Disabled");
			if (!upgradeList.Contains(_existingSot.Id) || !upgradeList.Contains(_newSot.Id))
				throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

			var oldIndex = Array.IndexOf((int[])upgradeList, _existingSot.Id);
			var newIndex = Array.IndexOf((int[])upgradeList, _newSot.Id);
			// The target must come strictly after the current type. Example: with list [5, 8, 9],
			// 5→9 passes (0 < 2), while 9→8 (2 ≥ 1) and 8→8 fail.
			if (oldIndex >= newIndex)
				throw new ClientLogicException(ErrorCode.Generic_ObjectsDataMismatch, "Invalid object data");

			//check price
			var priceOfExisting = user.Shop.GetPrice(_existingSot, _robot.Level, true);
			var priceOfNew = user.Shop.GetPrice(_newSot, 1, true);
			// Example: if the new type costs 500 and the existing robot 300, then 200 is charged.
			_price = priceOfNew.Substract(priceOfExisting);
			if (!user.Resources.IsEnough(_price))
				throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");

			//check object
			var remoteSceneObject = user.Sector.GetBuilding(_robot.Id);
			if (remoteSceneObject == null)
				throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Object is not found");
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			// The old level is saved here so that Undo can put it back after it is reset to 0
			// below.
			_prevLevel = _robot.Level;
			_robot.Type = _newSot;
			_robot.ConstructionInfo.Level = 0;

			// The type is swapped above before this query, so the count is taken for the new
			// type's id.
			var robotsOfNewType = user.Sector.GetBuildings(_robot.Type.Id);
			int count = robotsOfNewType.Count();

			user.ConstructionData.SetConstructionPeriod(_robot, user.Normalization.Time, instantly: false, buildingsCount: count);
			user.Resources.Substract(_price);
		}

		protected override void Edit(UserEditContext user, Input input, Otuput output)
		{
			_robot.Update(user, output.UpgradedRobot);

			// Only the difference is adjusted. Example: a local charge of 200 against an output
			// price of 150 adds 50 back.
			if (_price.NotEquals(output.Price))
				user.Resources.Add(_price.Substract(output.Price));
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			_robot.Type = _existingSot;
			_robot.ConstructionInfo.Level = _prevLevel;
			_robot.ConstructionInfo.ConstructionStartTime = null;
			_robot.ConstructionInfo.ConstructionFinishTime = null;

			// This refunds the locally computed _price, which is the same amount PreEdit deducted.
			user.Resources.Add(_price);
			return false;
		}

		public class Input
		{
			[Json("o")]
			public long UpgradingRobotId;
			[Json("l")]
			public int NewRobotTypeId;
		}
		public class Otuput
		{
			[Json("o")]
			public SceneObject UpgradedRobot;
			[Json("p")]
			public Resources Price;
		}
	}
}
