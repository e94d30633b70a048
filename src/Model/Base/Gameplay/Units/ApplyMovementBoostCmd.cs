/*
 * A client command that spends a bought speed boost to bring forward an army's arrival. The
 * constructor resolves the unit id and names the server call. Validate checks the unit, its owner
 * and the boost, and caches them in fields. PreEdit sets a predicted arrival time locally and
 * removes the item; Edit overwrites that prediction with the server's arrival time. Undo restores
 * the saved arrival, item and item counter, so PreEdit relies on fields Validate sets and Undo
 * relies on fields PreEdit saves.
 */
using System;
using System.Linq;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Network.GameServer;
using Json;
using DateTime = System.DateTime;
using TimeSpan = System.TimeSpan;

namespace Assets.Model.Base.Gameplay.Units
{
	public class ApplyMovementBoostCmd: UserEditCmd<ApplyMovementBoostCmd.Input, ApplyMovementBoostCmd.Output>
	{
		public class Input
		{
			[JsonAttribute("u")] public long UnitId;
			[JsonAttribute("b")] public int BoostId;
		}

		public class Output
		{
			[JsonAttribute("a")] public System.DateTime ArrivalTime;
		}

		/// <summary>
		/// Set by Validate and reused by the later steps.
		/// </summary>
		private Unit _unit;
		private BlackMarketItem _itemType;
		private UserBlackMarketItem _removedItem;
		private System.DateTime _prevArrivalTime;
		/// <summary>
		/// Saved in PreEdit and written back in Undo alongside the re-added item.
		/// </summary>
		private long _lastBlackMarketItemId;

		public ApplyMovementBoostCmd(UserRef<Unit> unit, int itemId)
		{
			var input = new Input();
			input.BoostId = itemId;
			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				input.UnitId = unit.Get(user).UnitId;
			}
			Init("UnitManager.ApplyMovementBoost", input);
		}

		protected override void Validate(UserReadContext user, Input input)
		{
			_unit = user.Units.Get().FirstOrDefault(unit => unit.UnitId == input.UnitId);
			// An unknown unit, one with no remaining time, or one not moving forward is all
			// reported as not found.
			if ((_unit == null) || (_unit.LeftTime == null) || (_unit.LeftTime.Value <= TimeSpan.Zero) || (_unit.StateMovingForward == null))
			{
				throw new ClientLogicException(ErrorCode.Unit_UnitNotFound, "No such unit");
			}

			// StateMovingForward is non-null by this point, so this rejects units carrying no
			// troops payload.
			if (_unit.TroopsPayload == null || _unit.StateMovingForward == null)
			{
				throw new ClientLogicException(ErrorCode.Unit_WrongUnitState, "Boost can be only applied to army moving forvard");
			}

			if (_unit.OwnerUserId != user.Id)
			{
				throw new ClientLogicException(ErrorCode.Unit_UserIsNotUnitOwner, "Cannot boost other users` army");
			}

			_itemType = StaticData.Current.BlackMarketData.GetType(input.BoostId);
			if (_itemType == null)
			{
				throw new ClientLogicException(ErrorCode.Boost_BoostNotFound, "There is no such boost " + input.BoostId);
			}

			if (_itemType.BoostData == null)
			{
				throw new ClientLogicException("Item is not boost " + input.BoostId);
			}

			// Checks only that at least one bought item of this type exists.
			if (user.BlackMarket.BoughtItems.FirstOrDefault(i => (int) i.TypeId == input.BoostId) == null)
			{
				throw new ClientLogicException(ErrorCode.Boost_BoostNotFound, "User has no such boost");
			}

			// A payload with a non-null support list counts as supported, even when the list is
			// empty.
			if (_unit.TroopsPayload.HasSupport && !_itemType.BoostData.ApplicableForSupportTroops)
			{
				throw new ClientLogicException(ErrorCode.CooperativeAttack_CantBoostSupportAttack, "Cannot boost support attack");
			}
		}

		protected override void PreEdit(UserEditContext user, Input input)
		{
			_lastBlackMarketItemId = user.BlackMarket.LastItemId;
			DateTime now = user.Normalization.Time;
			// The remaining time is scaled by the coefficient: with 4 hours left and a coefficient
			// of 0.5, newHours is 2, so the new arrival is now plus 2 hours.
			double newHours = (_unit.StateMovingForward.ArrivalTime.Subtract(now)).TotalHours * _itemType.BoostData.SpeedUpCoeficient;
			_prevArrivalTime = _unit.StateMovingForward.ArrivalTime;
			_unit.StateMovingForward.ArrivalTime = user.Normalization.Time + TimeSpan.FromHours(newHours);
			_removedItem = user.BlackMarket.RemoveItem(_itemType.Id);
			user.Units.OnUnitStateChanged.Enqueue(_unit);
		}

		protected override void Edit(UserEditContext user, Input input, Output output)
		{
			// The server's arrival time replaces the local prediction, and notifications are
			// rescheduled from it.
			_unit.StateMovingForward.ArrivalTime = output.ArrivalTime;
			AppModel.LocalNotifications.ScheduleUnit(_unit);
		}

		protected override bool Undo(UserEditContext user, Input input)
		{
			user.BlackMarket.LastItemId = _lastBlackMarketItemId;
			_unit.StateMovingForward.ArrivalTime = _prevArrivalTime;
			user.BlackMarket.AddItem(_removedItem);
			user.Units.OnUnitStateChanged.Enqueue(_unit);
			return false;
		}
	}
}
