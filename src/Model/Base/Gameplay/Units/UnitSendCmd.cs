/*
 * Sends a unit, either a troops unit or a trading caravan, from an owner to a target as a user
 * edit command with a local step, a server-result step and a rollback. The constructor packs its
 * arguments into an Input and calls Init. Validate rejects malformed input, and PreEdit creates or
 * looks up the unit locally and marks it as waiting for arrival. Edit merges the server's unit,
 * then adjusts support, bunker and robbery state, statistics and known users. Undo reverses
 * PreEdit. The _unit field links these steps, so Edit and Undo depend on PreEdit having set it.
 */
using Assets.Dependencies.Logging;
using Assets.Model.Base.Common.Analytics;
using Assets.Model.Base.Common.Errors;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.Model.Base.Network.GameServer;
using Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Assets.Model.Base.Gameplay.Units{
	public class UnitSendCmd : UserEditCmd<UnitSendCmd.Input, Unit> {
		#region Input
		public class Input {
			[Json.Json("o")]
			public long OwnerUserId;
			[Json.Json("t")]
			public long TargetUserId;
			[Json.Json("u")]
			public MapObjectTypeId TargetTypeId;
			[Json.Json("di")]
			public TradingPayload TradingPayload;
			[Json.Json("ti")]
			public TroopsPayload TroopsPayload;
			[Json.Json("bt")]
			public Troops.Troops BunkerTroops;
			[Json.Json("b")]
			public List<int> BlackMarketItemIds;
			[Json.Json("k")]
			public MapPos KnownTargetMapPos;

			/// <summary>
			/// JsonSkip keeps this derived flag out of the serialized input. It is true only for a
			/// UserOrLocation target with a negative id, so a target id of -5 counts as a location
			/// and 5 does not.
			/// </summary>
			[JsonSkip]
			public bool TargetIsLocation{
				get{
					return TargetTypeId == MapObjectTypeId.UserOrLocation && TargetUserId < 0;
				}
			}
		}
		#endregion

		private static readonly ILog Log=LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private Unit _unit;

		public UnitSendCmd(long ownerUserId,long targetUserId,TradingPayload tradingPayload,TroopsPayload troopsPayload,MapObjectTypeId targetTypeId=MapObjectTypeId.UserOrLocation,Troops.Troops bunkerTroops=null,MapPos knownTargetMapPost=null,List<int> blackMarketItemIds=null) {
			EventCategory=EventCategory.Units;

			// Zero ids are only logged as errors, and the command is still built.
			if(ownerUserId==0||targetUserId==0) {
				Log.Error("UnitSendCmd: owner or target is demo user");
			}

			const string cmdName="SendUnit";
			var input=new Input {
				OwnerUserId=ownerUserId,
				TargetUserId=targetUserId,
				TargetTypeId=targetTypeId,
				TradingPayload=tradingPayload,
				TroopsPayload=troopsPayload,
				BunkerTroops=bunkerTroops,
				KnownTargetMapPos=knownTargetMapPost,
				BlackMarketItemIds=blackMarketItemIds
			};
			Init(cmdName,input);
		}

		protected override void Validate(UserReadContext user,Input input) {
			// The XOR requires exactly one payload. If both are null or both are set, the
			// condition is true and the input is rejected.
			if(!(input.TroopsPayload==null^input.TradingPayload==null)) {
				throw new ClientLogicException("Only troops or trading payloads should be set");
			}

			if(input.TroopsPayload!=null) {
				// A troops payload passes this check if either the main troops or the bunker
				// troops are non-empty.
				if((input.TroopsPayload.Troops==null||input.TroopsPayload.Troops.IsEmpty)
				   &&(input.BunkerTroops==null ||input.BunkerTroops.IsEmpty)) {
					throw new ClientLogicException("Troops should be set");
				}
			}

			// The caller must be the unit's owner or its target.
			if(input.OwnerUserId!=user.Id&&input.TargetUserId!=user.Id) {
				throw new ClientLogicException("The user is not owner and not target user of the unit.");
			}

			if(input.TradingPayload!=null) {
				if(input.TradingPayload.Resources!=null&&InvalidResources(input.TradingPayload.Resources)) {
					throw new ClientLogicException("Invalid trading unit send requested.");
				}
				if(input.TargetIsLocation||input.TargetTypeId==MapObjectTypeId.RaidLocation) {
					throw new ClientLogicException("Could not send trading unit to location or raid location");
				}
				if(input.TradingPayload.DrawingPart!=null&&!IsDrawingsPayloadValid(input.TradingPayload)) {
					throw new ClientLogicException("Drawing is blocked for trading");
				}
			}else if(input.TroopsPayload!=null) {
				// Any troop type with a count of zero or less rejects the whole payload, whether
				// it is in the main troops or the bunker troops.
				if((input.TroopsPayload.Troops!=null&&input.TroopsPayload.Troops.CountByType.Any(t=>t.Value<=0))
				   ||(input.BunkerTroops!=null&&input.BunkerTroops.CountByType.Any(t=>t.Value<=0))) {
					throw new ClientLogicException("Invalid troops payload.");
				}
				// Enum.IsDefined rejects integers cast to TroopsOrderId that match no declared
				// order.
				if(!Enum.IsDefined(typeof(TroopsOrderId),input.TroopsPayload.Order)) {
					throw new ClientLogicException("Invalid troops order");
				}
				// Bunker troops cannot go out with a Bunker or Return order.
				if(input.BunkerTroops!=null&&(input.TroopsPayload.Order==TroopsOrderId.Bunker||input.TroopsPayload.Order==TroopsOrderId.Return)) {
					throw new ClientLogicException("Can not send unit with order Bunker to bunker");
				}
			}
		}

		protected override void PreEdit(UserEditContext user,Input input) {
			// The owner branch creates and registers a new unit. The target branch reuses the
			// owner's unit that already sits in the target's sector.
			if(input.OwnerUserId==input.TargetUserId||input.OwnerUserId==user.Id) {
				_unit=user.Units.CreateUnit(input.OwnerUserId,input.TargetUserId,input.TargetTypeId);

				_unit.TroopsPayload=input.TroopsPayload;
				_unit.TradingPayload=input.TradingPayload;

				user.Units.Add(_unit);
			}else if(input.TargetUserId==user.Id && input.TargetTypeId==MapObjectTypeId.UserOrLocation) {
				_unit=user.Units.FindInSectorUnit(input.OwnerUserId,input.TargetUserId);
			}

			// Both branches put the unit into the waiting-for-arrival state and queue a
			// state-change notification.
			_unit.WaitArrival();
			user.Units.OnUnitStateChanged.Enqueue(_unit);
		}

		protected override void Edit(UserEditContext user,Input input,Unit unit) {
			// A null server unit means the send did not happen, so PreEdit is reverted if it
			// produced a unit.
			if(unit==null) {
				if(_unit!=null) {
					Undo(user,input);
				}
				return;
			}

			// Copies the server's state into the local unit from PreEdit.
			_unit.Update(user,unit);

			if(user.Id==unit.OwnerUserId) {
				if(unit.StateMovingForward!=null) {
					user.Units.Load(unit,input.BunkerTroops);
					if(unit.TroopsPayload!=null&&unit.TroopsPayload.HasSupport) {
						foreach(var supportTroops in unit.TroopsPayload.SupportTroops) {
							// Each support group is taken from the sector unit of its owner. The
							// unit is removed when its troops equal the group, and reduced
							// otherwise.
							var unitToReduce=user.Units.FindInSectorUnit(supportTroops.OwnerUserId,user.Id);
							if(unitToReduce==null||unitToReduce.TroopsPayload==null) {
								continue;
							}
							if(unitToReduce.TroopsPayload.Troops.Equals(supportTroops.Troops)) {
								user.Units.Remove(unitToReduce);
							}else {
								unitToReduce.TroopsPayload.Troops.RemoveTroops(supportTroops.Troops);
							}
						}
					}
				}

				// The robbery counter is decreased only for a forward-moving robbery that is not
				// aimed at a raid location and whose target has no occupant unit.
				if(unit.TroopsPayload!=null&&unit.TroopsPayload.Order==TroopsOrderId.Robbery&&unit.StateMovingForward!=null&&unit.TargetTypeId!=MapObjectTypeId.RaidLocation&&user.Units.FindOccupantUnit(unit.TargetUserId)==null) {
					user.Units.DecRobberyCounter(unit.StateMovingForward.DepartureTime);
				}

				if(unit.StateMovingForward!=null&&unit.TroopsPayload!=null&&unit.TroopsPayload.Order==TroopsOrderId.Reinforcement&&unit.TargetTypeId==MapObjectTypeId.UserOrLocation&&!unit.TargetIsLocation) {
					user.Stats.ReinforcementSent(unit.TroopsPayload.Troops);
				}

				if(unit.TradingPayload!=null) {
					user.Stats.CaravanSended();
				}

				// A Bunker-order unit that is moving back removes its troops from the bunker unit,
				// and an emptied bunker unit is removed.
				if(unit.TroopsPayload!=null&&unit.TroopsPayload.Order==TroopsOrderId.Bunker&&unit.StateMovingBack!=null) {
					var bunkerUnit=user.Units.FindInBunkerUnit();
					if(bunkerUnit!=null) {
						bunkerUnit.TroopsPayload.Troops.RemoveTroops(unit.TroopsPayload.Troops);
						if(bunkerUnit.TroopsPayload.Troops.IsEmpty) {
							user.Units.Remove(bunkerUnit);
						}
					}
				}
			}else {
				// As target, the local sector unit is replaced by the server's copy. The copy is
				// dropped if it carries no troops.
				var unitToRemove=user.Units.FindInSectorUnit(unit.OwnerUserId,unit.TargetUserId);

				if(unitToRemove!=null) {
					user.Units.Remove(unitToRemove);
				}

				if(!unit.TroopsPayload.Troops.IsEmpty) {
					user.Units.Add(unit);
				}
			}

			// Troops drawn from the bunker are subtracted from it, and an emptied bunker unit is
			// removed.
			if(input.BunkerTroops!=null) {
				var bunkerUnit=user.Units.FindInBunkerUnit();
				if(bunkerUnit!=null) {
					bunkerUnit.TroopsPayload.Troops.RemoveTroops(input.BunkerTroops);
					if(bunkerUnit.TroopsPayload.Troops.IsEmpty) {
						user.Units.Remove(bunkerUnit);
					}
				}
			}

			user.KnownUsers.UpdateOnUnitSent(user,unit);

			user.Units.Sent(unit);

			AppModel.LocalNotifications.ScheduleUnit(_unit);
		}

		protected override bool Undo(UserEditContext user,Input input) {
			// Mirrors PreEdit. The owner branch removes the created unit and steps the last unit
			// id back, and the target branch returns the unit to the sector state. Undo always
			// reports false.
			if(input.OwnerUserId==input.TargetUserId||input.OwnerUserId==user.Id) {
				user.Units.DecrementLastUnitId();
				user.Units.Remove(_unit);
			}else if(input.TargetUserId==user.Id && input.TargetTypeId==MapObjectTypeId.UserOrLocation) {
				_unit.StayInSector();
				user.Units.OnUnitStateChanged.Enqueue(_unit);
			}
			return false;
		}

		public bool InvalidResources(Resources res) {
			// Capacity must match the value from GetAny within double.Epsilon. If
			// MaxCaravanCapacity were 500, a capacity of 600 would be invalid, and so would
			// negative resources or negative money.
			double capacity=res.Capacity();
			return	res.IsNegative()
				||	Math.Abs(capacity-res.GetAny())>double.Epsilon
				||	capacity>StaticData.Current.MaxCaravanCapacity
				||	res.Money<0;
		}

		public bool IsDrawingsPayloadValid(TradingPayload payload) {
			var type=StaticData.GetObjectType(payload.DrawingPart.TypeId);
			// IsBlockedForTrade is nullable, so both null and false allow trading. A missing type
			// or missing drawing info makes the payload invalid.
			return type!=null&&type.DrawingInfo!=null&&(type.DrawingInfo.IsBlockedForTrade==null||type.DrawingInfo.IsBlockedForTrade==false);
		}
	}
}
