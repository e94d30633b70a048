/*
 * Backs one row in the command-center troop lists. Set takes a Params bundle and stores the
 * filter, the order derived from that filter and the usage type. It then, by usage type, fills
 * unit details, an empty or warning text, or a general title; other usage types only get the
 * shared properties. The click handler later reads the ids and order saved during Set to choose
 * between the moving-units tab, the troop-sending form and the troops-info form, so Set must run
 * before a click.
 */
using System;
using Assets.Dependencies.Utility;

using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.TroopsInfo;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.ViewModel.Base.Controls;

namespace Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector
{
	public class TroopInSectorItemContext : SimpleContext, ISettableContext2<TroopInSectorItemContext.Params>
	{
		/// <summary>
		/// Set has its own branch only for UnitInfo, EmptyUnitInfo, WarningMessage and GeneralInfo;
		/// every value still reaches the view as the integer in UsageTypeId.
		/// </summary>
		public enum UsageType
		{
			GeneralInfo,
			UnitInfo,
			EmptyUnitInfo,
			WarningMessage,
			FreeUnitSlotAvailable,
			FreeUnitSlotUnavailable,
			NotFreeUnitSlot,
			PaidNotBoughtUnitSlot,
			PaidNotBoughtUnitSlotLocked,
			Tower,
			AllyTower,
			FreeTower,
			PayFreeTower,
			PayCiperTower,
			PayGoldTower,
		}

		public struct Params
		{
			public Unit CurrnentUnit;
			public long TargetId;
			public TroopsFilterCategories Filter;
			public bool IsFirstInList;
			public bool IsLastInList;
			public UsageType ItemUsageType;
			public bool IsUnclickable;
			public TowerUnitSlot UnitsSlot;
			public long? AllianceId;
			public Location Location;
			public Action LoadLocations;
			public bool HasUnitInOtherSlot;
		}

		#region consts

		/// <summary>
		/// These are written in Set or SetUnitInfo and read back by the click handlers; SlotId is
		/// passed on as the tower slot id.
		/// </summary>
		protected TroopsFilterCategories Filter;
		protected int? SlotId;
		protected long OwnerId;
		protected long TargetId;

		#endregion

		#region fields

		/// <summary>
		/// Set only when SetUnitInfo receives a unit; a UnitInfo row with no unit id sends a click
		/// to the moving-units tab.
		/// </summary>
		private long? _unitId = null;
		private bool _isUnclickable;
		private UsageType _itemUsageType;
		/// <summary>
		/// Starts as All and is replaced in Set with the order derived from the filter.
		/// </summary>
		protected TroopsOrderId _orderId = TroopsOrderId.All;

		#endregion

		#region properties

		public readonly BoolProperty IsClickable = new BoolProperty();
		public readonly BoolProperty IsFirstInList = new BoolProperty();
		public readonly BoolProperty IsLastInList = new BoolProperty();
		public readonly BoolProperty UnitIsMoving = new BoolProperty();
		public readonly BoolProperty UnitNotSeen = new BoolProperty();

		public readonly IntProperty OrderId = new IntProperty();
		public readonly IntProperty FilterId = new IntProperty();
		
		public readonly IntProperty UsageTypeId = new IntProperty();

	    public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Text = new StringProperty();

	    public readonly TroopsInfoHeaderContext Info = new TroopsInfoHeaderContext();
		public readonly TroopsInfoParametersContext TroopsParameters = new TroopsInfoParametersContext();

	    #endregion

		#region unit loading

        /// <summary>
        /// Common properties are set after the switch, so they are filled even when SetUnitInfo
        /// returns early.
        /// </summary>
        public virtual void Set(UserReadContext user, Params data)
        {
			_isUnclickable = data.IsUnclickable;

			Filter = data.Filter;
			// The row's order comes from the filter; the unit's own payload order is used only for
			// the header in SetUnitInfo.
			this._orderId = UnitHelper.GetTroopsOrderIdByFilter(data.Filter);
			_itemUsageType = data.ItemUsageType;
			switch (data.ItemUsageType)
			{
				case UsageType.UnitInfo:
					this.SetUnitInfo(user, data);
					break;
				case UsageType.EmptyUnitInfo:
				case UsageType.WarningMessage:					
					Text.Set(UnitHelper.GetUnitEmptyText(data.Filter, data.IsFirstInList));
					break;
				case UsageType.GeneralInfo:
					// For ally rows OwnerId is left unchanged, so it keeps its default or an
					// earlier value.
					if (data.Filter != TroopsFilterCategories.AllyUnit)
					{
						this.OwnerId = AppModel.UserId;
					}
					this.TargetId = data.TargetId;
					Text.Set(UnitHelper.GetItemGeneralTitle(data.Filter));
					break;
			}

			Title.Set(UnitHelper.GetHeaderText(data.Filter));
			IsFirstInList.Set(data.IsFirstInList);
			IsLastInList.Set(data.IsLastInList);
			OrderId.Set((int)this._orderId);
			IsClickable.Set(!data.IsUnclickable);
			FilterId.Set((int)data.Filter);

			UsageTypeId.Set((int)data.ItemUsageType);
        }

	    /// <summary>
	    /// There are three cases: a unit is given, so ids, order and troop parameters come from the
	    /// unit; no unit but a slot with a user, so ids come from the slot and the order is
	    /// Reinforcement; neither, so the method returns without touching Info. Example: no unit,
	    /// slot user 42, current user 7 gives UnitNotSeen true, OwnerId 42 and target type
	    /// UserOrLocation.
	    /// </summary>
	    private void SetUnitInfo(UserReadContext user, Params data)
	    {
			long? unitIdTemp = null;

			var currentUnit = data.CurrnentUnit;
			var isUnitInMovement = currentUnit != null;
			// True when a slot is given and holds a user id.
			bool unitIsNotInSlot = data.UnitsSlot != null && data.UnitsSlot.UserId.HasValue;
			MapObjectTypeId targetTypeId;
			TroopsOrderId orderId;

	        // The property is set to whether a unit was given.
	        UnitIsMoving.Set(isUnitInMovement);
			// Hides another user's slot contents only when no unit is given.
			UnitNotSeen.Set(!isUnitInMovement && unitIsNotInSlot && data.UnitsSlot.UserId.Value != AppModel.UserId);
	        TroopsOwnerType owner;
	        if (isUnitInMovement)
	        {
				_unitId = currentUnit.UnitId;

				this.TargetId = currentUnit.TargetUserId;
	        	this.OwnerId = currentUnit.OwnerUserId;


				targetTypeId = currentUnit.TargetTypeId;
				unitIdTemp = currentUnit.UnitId;
				orderId = currentUnit.TroopsPayload.Order;
	        	// Owner type decides whether the parameters treat the troops as the user's own or
	        	// foreign.
	        	owner = (currentUnit.OwnerUserId == AppModel.UserId) ? TroopsOwnerType.Own : TroopsOwnerType.Foreigh;
				// Without payload troops the parameters are not reset and keep any earlier values.
				if (currentUnit.TroopsPayload.Troops != null)
				{
					TroopsParameters.Set(user, currentUnit.TroopsPayload.Troops.CountByType, data.Filter, owner);
				}
	        }
            else if (unitIsNotInSlot)
            {
				this.TargetId = data.TargetId;

				this.OwnerId = data.UnitsSlot.UserId.Value;
				targetTypeId = MapObjectTypeId.UserOrLocation;
				orderId = TroopsOrderId.Reinforcement;
            }
            else
            {
                return;
            }

			// For ally filters the header targets the owner rather than the target, so it
			// describes the allied player who owns the unit.
			Info.Set(user, new TroopsInfoHeaderContext.Params
			{
				TroopsData = new TroopsFilterHelper.FilterSettings
				{
					UnitId = unitIdTemp,
					TargetId = (data.Filter == TroopsFilterCategories.AllyUnit || data.Filter == TroopsFilterCategories.AllyUnitInEmitter) ? this.OwnerId : this.TargetId,
					OwnerId = this.OwnerId,
					MapObjTypeId = targetTypeId
				},
				OrderId = orderId,
				LoadLocations = data.LoadLocations,
			});
	    }

	    #endregion

		#region onclicks

	    /// <summary>
	    /// Checks run in order: unclickable rows do nothing; a UnitInfo row without a unit id opens
	    /// moving units; an own unit in another sector opens sending; anything else opens troops
	    /// info.
	    /// </summary>
	    public void OnOpenCallback()
	    {
			if (_isUnclickable)
			{
				return;
			}

			if (!_unitId.HasValue && _itemUsageType == UsageType.UnitInfo)
			{
				AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State
				{
					TabToOpen = CommandCenterContext.Tab.MovingUnits
				});
			}
			else if (this.Filter == TroopsFilterCategories.ThisUserInOtherSector
				&& this._unitId.HasValue)
			{
				this.OpenTroopsSendingForm(this.OwnerId, this.TargetId, this._unitId.Value, this._orderId);
			}
			else
			{
				this.OpenTroopsInfoForm();
			}
		}

	    /// <summary>
	    /// For general filter categories OwnerId is passed as null; the dropdown filter is turned
	    /// on only for AllFriendly.
	    /// </summary>
	    private void OpenTroopsInfoForm()
	    {
			AppViewModel.Forms.Open(FormType.TroopsInfo, new TroopsInfoContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = (TroopsInfoHelper.GeneralFilterCategories.Contains(this.Filter)) ? null : (long?)this.OwnerId,
					TargetId = this.TargetId,
					UnitId = this._unitId,
					TowerUnitSlotId = this.SlotId,
				},
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = this.Filter,
					KindIdfilter = TroopsKindId.All
				},
				TurnOnDropDownFilter = (this.Filter == TroopsFilterCategories.AllFriendly),
				OrderId = this._orderId,
			});
		}
		
		private void OpenTroopsSendingForm(long userId, long targetUserId, long unitId, TroopsOrderId orderId)
		{
			// A missing note leads to the direct branch below.
			var targetUserNote = AppModel.UserNotes[targetUserId];
			// The newbie check runs only for the user's own unit in a UnitInfo row with a known
			// target note; the form is opened through the callback handed to CheckAndWarnNewbie.
			if (AppModel.UserId == userId && this._itemUsageType == UsageType.UnitInfo && targetUserNote != null)
			{
				TroopsSendingHelper.CheckAndWarnNewbie(targetUserNote, orderId, () => this.OpenTroopsSendingFormCallback(userId, targetUserId, unitId, orderId));
			}
			else
			{
				this.OpenTroopsSendingFormCallback(userId, targetUserId, unitId, orderId);
			}
		}

		/// <summary>
		/// Virtual so subclasses can change how the sending form is opened once any warning is
		/// passed.
		/// </summary>
		protected virtual void OpenTroopsSendingFormCallback(long userId, long targetUserId, long unitId, TroopsOrderId orderId)
	    {
			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
                {
                    OwnerId = userId,
                    TargetId = targetUserId,
                    TowerUnitSlotId = this.SlotId
                },
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = this.Filter,
					KindIdfilter = TroopsKindId.All
				},
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			});
		}

		#endregion
	}
}
