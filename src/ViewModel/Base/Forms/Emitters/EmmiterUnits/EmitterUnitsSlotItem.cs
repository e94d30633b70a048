/*
 * Builds the view-model for one row in a location's list of tower unit slots. Set fills the row's
 * text, a warning for paid slots, a group title and counter on the first row, and the price of an
 * unbought paid slot. It also stores the slot, the price and a location reference, which
 * BuyUnitSlot needs later. BuyUnitSlot asks for confirmation in a popup, then runs the buy command
 * with the UI blocked. The send methods open the troops-sending form filtered to this slot.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits
{
  public class EmitterUnitsSlotItem : TroopInSectorItemContext, ISettableContext2<KeyValuePair<Location, TowerUnitSlot>>
  {
    private UserRef<Location> _locationRef;
    private Resources _price;
    private TowerUnitSlot _slot;
    private bool _hasLowRang;
    public readonly StringProperty WarrningMessage;
    public readonly StringProperty UnitSlotsAmount;
    public readonly IntProperty Price;
    public readonly BoolProperty HasLowRang;

    public EmitterUnitsSlotItem()
    {
      this.WarrningMessage = new StringProperty();
      this.UnitSlotsAmount = new StringProperty();
      this.Price = new IntProperty();
      this.HasLowRang = new BoolProperty();
    }

    /// <summary>
    /// The target id is the negated location id, written back into data before base.Set so the base
    /// uses the same value. For example, location 42 gives target -42. The low-rank flag is stored
    /// before the later early returns, so it is set even for rows without a slot.
    /// </summary>
    public override void Set(UserReadContext user, TroopInSectorItemContext.Params data)
    {
      if (data.Location == null)
        return;
      this._slot = data.UnitsSlot;
      this._hasLowRang = user.Alliance.HasOneOfThreeLowRangs;
      this.HasLowRang.Set(this._hasLowRang);
      data.TargetId = -data.Location.Id;
      this.TargetId = data.TargetId;
      this.OwnerId = AppModel.UserId;
      base.Set(user, data);
      // These returns come after base.Set, so a row with no slot, or a slot with no static info,
      // keeps its base fields but gets no text, slot id or price.
      if (data.UnitsSlot == null)
        return;
      TowerUnitSlotInfo unitSlotById = StaticData.Current.TowerData.GetUnitSlotById(data.UnitsSlot.SlotId);
      if (unitSlotById == null)
        return;
      this._locationRef = new UserRef<Location>(user, data.Location);
      this.SlotId = new int?(data.UnitsSlot.SlotId);
      // A slot counts as free when its static info has no price; any priced slot is treated as a
      // paid slot.
      bool isFreeSlot = unitSlotById.Price == null;
      this.Text.Set(EmitterUnitsSlotItem.GetSlotInfoText(data.UnitsSlot, this._hasLowRang));
      this.WarrningMessage.Set(!isFreeSlot ? Localizer.Instance.Localize("forms-emitterInfo-unitstab-paidUnitSlot-warrning") : string.Empty);
      // Only the first row of a list sets the group title and the filled/total counter. The free
      // group counts slots that hold a user, and the paid group counts bought slots. For example,
      // 2 bought out of 5 paid slots gives "2/5".
      if (data.IsFirstInList)
      {
        if (isFreeSlot)
        {
          List<TowerUnitSlot> groupSlots = data.Location.GameData.TowerData.UnitSlots.Where<TowerUnitSlot>(s => UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId)).ToList<TowerUnitSlot>();
          IEnumerable<TowerUnitSlot> filledSlots = groupSlots.Where<TowerUnitSlot>(s => s.UserId.HasValue);
          this.Title.SetLocalizedValue("forms-emitterInfo-unitstab-title-reinforcementFromPlayers");
          this.UnitSlotsAmount.Set(string.Format("{0}/{1}", filledSlots.Count<TowerUnitSlot>(), groupSlots.Count<TowerUnitSlot>()));
        }
        else
        {
          List<TowerUnitSlot> groupSlots = data.Location.GameData.TowerData.UnitSlots.Where<TowerUnitSlot>(s => !UnitHelper.CheckIfIsFreeUnitSlot(s.SlotId)).ToList<TowerUnitSlot>();
          IEnumerable<TowerUnitSlot> filledSlots = groupSlots.Where<TowerUnitSlot>(s => s.Bought);
          this.Title.SetLocalizedValue("forms-emitterInfo-unitstab-title-additionalSlotsForReinforcement");
          this.UnitSlotsAmount.Set(string.Format("{0}/{1}", filledSlots.Count<TowerUnitSlot>(), groupSlots.Count<TowerUnitSlot>()));
        }
      }
      // _price is assigned only for paid slots that are not yet bought, and BuyUnitSlot needs it.
      if (isFreeSlot || data.UnitsSlot.Bought)
        return;
      this._price = unitSlotById.Price;
      this.Price.Set((int) unitSlotById.Price.GoldMoney);
    }

    /// <summary>
    /// A row for one of the location's unit slots.
    /// </summary>
    public void Set(UserReadContext user, KeyValuePair<Location, TowerUnitSlot> slot) => this.Set(user, new TroopInSectorItemContext.Params() { Location = slot.Key, UnitsSlot = slot.Value });

    /// <summary>
    /// The low-rank text wins over the free or paid text when the slot is occupied. A null slot
    /// gives an empty string.
    /// </summary>
    private static string GetSlotInfoText(TowerUnitSlot slot, bool hasLowRang)
    {
      if (slot == null)
        return string.Empty;
      return hasLowRang && slot.UserId.HasValue ? Localizer.Instance.Localize("forms-emitterInfo-unitstab-slotWithUnit-lowAllianceRank") : (slot.IsFree() ? Localizer.Instance.Localize("forms-emitterInfo-unitstab-availableUnitSlot-info") : Localizer.Instance.Localize("forms-emitterInfo-unitstab-paidUnitSlot-info"));
    }

    /// <summary>
    /// unitId is widened to long, and the row's SlotId is passed so the form is limited to this
    /// slot. No troops are preselected.
    /// </summary>
    private void Send(long? targetId, int? unitId, long? ownerId, TroopsFilterCategories filterCategory, TroopsOrderId orderId)
    {
      AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State()
      {
        FilterSettings = new TroopsFilterHelper.FilterSettings()
        {
          TargetId = targetId,
          UnitId = unitId.HasValue ? new long?((long) unitId.Value) : new long?(),
          OwnerId = ownerId,
          TowerUnitSlotId = this.SlotId
        },
        Filter = new TroopsFilterHelper.Filter()
        {
          CategoryFilter = filterCategory,
          KindIdfilter = TroopsKindId.All
        },
        OrderId = orderId,
        SelectedSectorTroopsPayload = null,
        SelectedBunkerTroops = null
      });
    }

    /// <summary>
    /// The confirmation action runs the buy command, blocking the waiting view when it starts and
    /// unblocking it when it finishes.
    /// </summary>
    public void BuyUnitSlot()
    {
      if (!this.SlotId.HasValue || this._price == null || this._slot == null)
        return;
      AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(this._price, new Action(new BuyTowerUnitSlotCmd(this._locationRef, this.SlotId.Value).IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked)).IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)).Execute), new DateTime?()).ApplyText(Localizer.Instance.Localize("popup-purchaseConformation-emitterUnitSlot"), Localizer.Instance.Localize("popups-purchaseConformationPopup-button-confirm")));
    }

    public void OpenTroopsSendingFormForSlot()
    {
      if (!GlobalMapSectorsHelper.CheckIsMapAllowed())
        return;
      this.Send(new long?(this.TargetId), new int?(), new long?(AppModel.UserId), TroopsFilterCategories.ThisUserAll, TroopsOrderId.Reinforcement);
    }

    /// <summary>
    /// The base class calls this with the chosen user, target and unit, and the base Filter is
    /// reused as the category.
    /// </summary>
    protected override void OpenTroopsSendingFormCallback(long userId, long targetUserId, long unitId, TroopsOrderId orderId) => this.Send(new long?(targetUserId), new int?((int) unitId), new long?(userId), this.Filter, orderId);
  }
}
