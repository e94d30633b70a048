/*
 * Shows one black-market boost item and applies it to a chosen target. Set copies the item's boost
 * data into bindable properties (icon, name, description, stock) and into AccelerationSeconds and
 * AccelerationCoefficient. OnUseItem then reads the same State to build a command: a BoostTypeId
 * selects one of the instant buy commands, and without one a non-null Units ref selects a unit
 * return or movement boost. Each command that runs enqueues the State's OnStart when it starts and
 * OnFinish when it finishes. Set must run before OnUseItem, because OnUseItem reads the stored
 * state without a null check.
 */
namespace Assets.ViewModel.Base.Forms.Boost {
  using System;

  using Assets.Model.Base;
  using Assets.Model.Base.Gameplay;
  using Assets.Model.Base.Gameplay.Common;
  using Assets.Model.Base.Gameplay.Common.SceneObjects;
  using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
  using Assets.Model.Base.Gameplay.Quests.Data;
  using Assets.Model.Base.Gameplay.Shop.Commands;
  using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
  using Assets.Model.Base.Gameplay.Skills;
  using Assets.Model.Base.Gameplay.Troops;
  using Assets.Model.Base.Gameplay.Units;
  using Assets.Model.Base.Common.Localization;
  using Assets.ViewModel.Base.Common.Contextes;
  using Assets.ViewModel.Base.Common.Contextes.Core;
  using Assets.ViewModel.Base.Common.Misc;
  using Assets.ViewModel.Base.Popups;

  public class BoostItemContext : SimpleContext {
    /// <summary>
    /// Filled by the caller to describe what the boost targets. Which refs are read depends on
    /// BoostTypeId, or on Units when BoostTypeId is null.
    /// </summary>
    public class State {
      public BlackMarketItem Item;
      public int Count;
      public BoostTypeId? BoostTypeId;
      public TroopsGroupId? TroopsGroupId;
      public UserRef<QuestState> QuestStateRef;
      public UserRef<SceneObject> SoRef;
      public UserRef<TroopsOrder> OrderRef;
      public UserRef<Skill> SkillRef;
      public UserRef<Unit> Units;
      public bool IsTroopsGoingBack;
      /// <summary>
      /// Passed as the last argument to every command that OnUseItem builds.
      /// </summary>
      public int IdToUse;
      /// <summary>
      /// Enqueued from each command's starting and finished callbacks, so listeners can follow one
      /// boost use from start to end.
      /// </summary>
      public Model.Base.Common.Events.EventNoExcept OnStart = new Model.Base.Common.Events.EventNoExcept();
      public Model.Base.Common.Events.EventNoExcept OnFinish = new Model.Base.Common.Events.EventNoExcept();
    }

    /// <summary>
    /// Replaced on each Set call and read by OnUseItem and ApplyMovementBoost.
    /// </summary>
    private State _currentState;

    public readonly IntProperty AccelerationIconId = new IntProperty();
    public readonly StringProperty Name = new StringProperty();
    public readonly StringProperty AccelerationValue = new StringProperty();
    public readonly StringProperty AmountInStock = new StringProperty();
    public readonly BoolProperty BoostSendingTroopsFlag = new BoolProperty();
    public readonly IntProperty AccelerationValueWithoutPercent = new IntProperty();

    public double AccelerationSeconds { get; private set; }
    public double AccelerationCoefficient { get; private set; }

    public void Set(State state) {
      _currentState = state;
      // When Item or its BoostData is null, the state is still stored, but every property keeps
      // its previous value.
      if (_currentState.Item != null && _currentState.Item.BoostData != null) {
        var item = _currentState.Item;
        // A non-null result marks a troop-sending boost, which supplies its own icon, name and
        // explanation.
        var targetBoostValues = BlackMarketItemHelper.GetSendingTroopsBoostValues(item);
        this.BoostSendingTroopsFlag.Set(targetBoostValues != null);
        if (this.BoostSendingTroopsFlag) {
          // Example: SpeedUpCoeficient 0.75 gives (1 - 0.75) * 100 = 25.
          this.AccelerationValueWithoutPercent.Set((int)Math.Round((1 - item.BoostData.SpeedUpCoeficient) * 100));
        }
        this.AccelerationIconId.Set(targetBoostValues == null ? BoostsHelper.GetAccelerationBoostIconId(item) : targetBoostValues.IconId);
        this.AmountInStock.Set(state.Count);
        this.Name.Set(targetBoostValues == null ? Localizer.Instance.Localize("forms-blackMarket-items-constructionBoostHeader") : targetBoostValues.BoostName);
        // For a construction boost, the description is the boost duration formatted in full. For
        // example, TimeSeconds 3600 is formatted as a one-hour span.
        var description = targetBoostValues == null ? Localizer.Instance.Localize("forms-blackMarket-items-constructionBoostAcceleration", FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(this._currentState.Item.BoostData.TimeSeconds), DateFormatModes.Full)) : targetBoostValues.BoostExplanation;
        this.AccelerationValue.Set(description);

        // A troop-sending boost on troops that are not going back gets 0 seconds, because it works
        // through the coefficient. Every other case uses BoostData.TimeSeconds.
        this.AccelerationSeconds = (this.BoostSendingTroopsFlag.Value && !state.IsTroopsGoingBack) ? 0 : _currentState.Item.BoostData.TimeSeconds;
        this.AccelerationCoefficient = _currentState.Item.BoostData.SpeedUpCoeficient;
      }
    }

    public void OnUseItem() {
      // Clears the Unity developer console on every call, before any check runs.
      UnityEngine.Debug.ClearDeveloperConsole();

      if (_currentState.Item == null) {
        return;
      }

      // Nothing runs while the app model is inactive.
      if (!Model.Base.AppModel.IsActive) {
        return;
      }

      // BoostTypeId takes precedence: when it has a value, Units is never checked.
      if (_currentState.BoostTypeId.HasValue) {
        BuyBoostCmd cmd = null;
        switch (_currentState.BoostTypeId.Value) {
          case BoostTypeId.InstantTechnology:
            cmd = new BuyTechnologyBoostCmd(_currentState.SoRef, _currentState.IdToUse);
            break;
          case BoostTypeId.InstantBuilding:
            cmd = new BuyBuildingBoostCmd(_currentState.SoRef, _currentState.IdToUse);
            break;
          case BoostTypeId.InstantInventoryItem:
            cmd = new BuyInventoryBoostCmd(_currentState.SoRef, _currentState.IdToUse);
            break;
          case BoostTypeId.InstantSkill:
            cmd = new BuySkillBoostCmd(_currentState.SkillRef, _currentState.IdToUse);
            break;
          case BoostTypeId.InstantTroopsOrder:
            cmd = new BuyTroopsOrderBoostCmd(_currentState.OrderRef, _currentState.IdToUse);
            break;
          case BoostTypeId.DailyQuest:
            cmd = new BuyDailyBoostCmd(_currentState.QuestStateRef, _currentState.IdToUse);
            break;
          case BoostTypeId.InstantTroopsQueue:
            // Without a TroopsGroupId, cmd stays null, so nothing executes and neither event is
            // raised.
            if (_currentState.TroopsGroupId.HasValue) {
              cmd = new BuyTroopsQueueBoostCmd(_currentState.TroopsGroupId.Value, _currentState.IdToUse);
            }
            break;
        }

        // A BoostTypeId value with no matching case also leaves cmd null.
        if (cmd != null) {
          cmd.IfStarting(_ => _currentState.OnStart.Enqueue())
            .IfFinished(_ => _currentState.OnFinish.Enqueue())
            .Execute();
        }
      } else if (!_currentState.Units.IsNull) {
        // For units, a positive TimeSeconds selects a return boost. Otherwise a positive
        // coefficient selects a movement boost, and when both are zero nothing happens.
        if (_currentState.Item.BoostData.TimeSeconds > 0) {
          var cmd = new UnitReturnBoostCmd(_currentState.Units, _currentState.IdToUse);
          cmd.IfStarting(_ => _currentState.OnStart.Enqueue())
            .IfFinished(_ => _currentState.OnFinish.Enqueue())
            .Execute();
        } else if (_currentState.Item.BoostData.SpeedUpCoeficient > 0) {
          bool timeLeft;
          // The read scope is disposed before any dialog opens, so the callback below runs without
          // it.
          using (var user = AppModel.ReadUser()) {
            timeLeft = this._currentState.Units.Get(user).EnoughTimeForBoost;
          }
          if (!timeLeft) {
            // When there isn't enough time, the boost is applied only after the user confirms with
            // Ok. Choosing No drops it without raising events.
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-unitMovingProgressControl-boostSendingTroopsTimeWarning"), DialogResult.Ok | DialogResult.No, true, result => {
              if (result == DialogResult.Ok) {
                this.ApplyMovementBoost();
              }
            });
          } else {
            this.ApplyMovementBoost();
          }
        }
      }
    }

    private void ApplyMovementBoost() {
      var cmd = new ApplyMovementBoostCmd(_currentState.Units, _currentState.IdToUse);
      cmd.IfStarting(_ => _currentState.OnStart.Enqueue())
          .IfFinished(_ => _currentState.OnFinish.Enqueue())
          .Execute();
    }
  }
}
