/*
 * Holds the view-model of an emitter's units tab. It refreshes flags about returning troops and
 * alliance rights, and opens the forms and message boxes for sending troops, returning them and
 * setting permissions. Set must supply the location reference before any refresh. Subscribe reruns
 * the refresh on alliance, unit-state and location changes. Refresh stores the negated location id
 * and the alliance id, which the action methods read later. Returning attacking troops goes
 * through a confirmation box, then a command guarded by an in-progress flag, then a reload of the
 * location.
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
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.ViewModel.Base.Forms.TowerTroopsPermissionsForm;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Emitters.EmmiterUnits
{
  public class EmitterUnitsTabContext : RefreshableContext
  {
    protected UserRef<Location> LocationRef;
    /// <summary>
    /// When true, the next completed LoadLocations marks the context dirty once and clears the
    /// flag.
    /// </summary>
    protected bool IsFirstResresh;
    /// <summary>
    /// Stores the negated location id, and commands get it back with Math.Abs. For example,
    /// location 42 is stored as -42, and commands receive 42.
    /// </summary>
    protected long LocationId;
    protected long AllianceId;
    protected bool IsLowRang;
    /// <summary>
    /// Set while the return command runs, so SendUnitAttackingTroopsBack ignores new requests until
    /// it finishes.
    /// </summary>
    private bool _atackUnitsReturnInProcess;
    public readonly BoolProperty IsAllianceHead;
    public readonly BoolProperty CanBeReturned;
    public readonly BoolProperty ReturnRightsExitance;
    public readonly BoolProperty IsLoading;

    public EmitterUnitsTabContext()
    {
      this.IsAllianceHead = new BoolProperty();
      this.CanBeReturned = new BoolProperty();
      this.ReturnRightsExitance = new BoolProperty();
      this.IsLoading = new BoolProperty();
    }

    public void Set(UserRef<Location> locationRef) => this.LocationRef = locationRef;

    protected override void Subscribe(UserReadContext user)
    {
      this.Subscriber.Enable(user.Alliance.OnChanged);
      this.Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
      this.Subscriber.Enable(user.Locations.LocationsChanged);
    }

    protected override void Refresh(UserReadContext user)
    {
      if (this.LocationRef.IsNull)
        return;
      Location location = this.LocationRef.Get(user);
      this.LocationId = -location.Id;
      this.IsLowRang = user.Alliance.HasLowRang;
      this.AllianceId = user.Alliance.Id;
      // The flag is true when the ally troop count in the emitter is nonzero.
      this.CanBeReturned.Set(user.Units.GetAllyTroopsInEmitterAmount(location, true) != 0L);
      this.IsAllianceHead.Set(user.Alliance.IsAllianceLead);
      // Finds a unit in the target sector whose payload has no troops. Return rights are shown
      // only when there is no such unit and the user is in the permitted list or leads the
      // alliance. A null permitted list counts as not permitted.
      Unit unit = location.GameData.WorldData.Units.FirstOrDefault<Unit>(u => u.StateInTargetSector != null && u.TroopsPayload.Troops == null);
      ReadOnlyCollection<long> permittedMembers = user.Alliance.Towers.MembersPermittedToReturnTowerTroops;
      this.ReturnRightsExitance.Set(unit == null && (permittedMembers != null && permittedMembers.Contains(AppModel.UserId) || user.Alliance.IsAllianceLead));
    }

    public void OpenCommandCenter()
    {
      AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State()
      {
        TabToOpen = new CommandCenterContext.Tab?(CommandCenterContext.Tab.MovingUnits)
      });
    }

    private void SendUnitAttackingTroopsBack()
    {
      if (this._atackUnitsReturnInProcess)
        return;
      AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-unitsTab-returnAttackingConfirmation"), DialogResult.Ok | DialogResult.Cancel, true, result =>
      {
        if (result != DialogResult.Ok)
          return;
        this.ReturnTowerAttackingUnits();
      }, null, null);
    }

    /// <summary>
    /// On success it tells the user and reloads the location, so the refresh sees the troops after
    /// their return.
    /// </summary>
    private void ReturnTowerAttackingUnits() => new ReturnTowerAttackingUnitsCmd(Math.Abs(this.LocationId)).IfStarting(cmd => this._atackUnitsReturnInProcess = true).IfFinished(cmd => this._atackUnitsReturnInProcess = false).IfOk(cmd =>
    {
      AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-unitsTab-attackingTroopsReturned"), DialogResult.Ok, true, null, null, null);
      this.LoadLocations();
    }).Execute();

    /// <summary>
    /// Loads only this location, by its positive id, and IsLoading is true while the command runs.
    /// </summary>
    protected void LoadLocations() => new GetOwnLocationsCmd(new List<long>()
    {
      Math.Abs(this.LocationId)
    }).IfStarting(cmd => this.IsLoading.Set(true)).IfFinished(cmd =>
    {
      this.IsLoading.Set(false);
      if (!this.IsFirstResresh)
        return;
      this.MarkAsDirty();
      this.IsFirstResresh = false;
    }).Execute();

    /// <summary>
    /// The target is the negated location id, the same form EmitterUnitsSlotItem uses for its
    /// TargetId.
    /// </summary>
    private void Send(
      TroopsFilterCategories filterCategory,
      TroopsOrderId orderId)
    {
      AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State()
      {
        FilterSettings = new TroopsFilterHelper.FilterSettings()
        {
          TargetId = new long?(this.LocationId),
          OwnerId = new long?(AppModel.UserId)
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
    /// Opens the form listing this user's troops in other sectors, with a return order. No map
    /// check is made here.
    /// </summary>
    public void OnReturnYoursTroops() => this.Send(TroopsFilterCategories.ThisUserInOtherSector, TroopsOrderId.Return);

    public void OnReturnAllAttacking()
    {
      if (this.LocationRef.IsNull || !GlobalMapSectorsHelper.CheckIsMapAllowed())
        return;
      using (UserReadContext userReadContext = AppModel.ReadUser())
      {
        Location location = this.LocationRef.Get(userReadContext);
        // Counts units in the target sector that carry any troop type of the attacking kind. With
        // none, the user gets a message and nothing is sent. The read context is disposed before
        // the confirmation opens.
        if (location.GameData.WorldData.Units.Where<Unit>(u => u.StateInTargetSector != null && u.TroopsPayload.Troops != null && u.TroopsPayload.Troops.CountByType.Any<KeyValuePair<int, long>>(p => StaticData.GetObjectType(p.Key).TroopsInfo.KindId == TroopsKindId.Attacking)).ToList<Unit>().Count == 0)
        {
          AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitter-unitsTab-noAttackTroopsInEmitter"), DialogResult.Ok, true, null, null, null);
          return;
        }
      }
      this.SendUnitAttackingTroopsBack();
    }

    /// <summary>
    /// Uses AllianceId from the last Refresh.
    /// </summary>
    public void OnOpenReturnBackRights() => AppViewModel.Forms.Open(FormType.TowerTroopsPermissionsForm, new TowerTroopsPermissionsContext.State()
    {
      AllianceId = new long?(this.AllianceId),
      IsReturnAttackPermissions = true
    });

    /// <summary>
    /// Like OpenTroopsSendingFormForSlot, but with no slot filter: all of the user's troops, sent
    /// as reinforcement to this location.
    /// </summary>
    public void OnSendTroops()
    {
      if (!GlobalMapSectorsHelper.CheckIsMapAllowed())
        return;
      this.Send(TroopsFilterCategories.ThisUserAll, TroopsOrderId.Reinforcement);
    }
  }
}
