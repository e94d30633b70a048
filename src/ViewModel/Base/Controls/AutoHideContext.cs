/*
 * Drives an auto-hide indicator from the user's active UserAutoMoveTroopsBunker effect, showing
 * its remaining time and whether it can be prolonged. Subscribe listens for effect changes only
 * while the UnitAutoHideEnabled feature is on, and Refresh then re-reads the effect.
 * RefreshAutohide turns the effect's end time into a countdown. While the effect is active,
 * normalized refreshes keep calling RefreshAutohide so the timer keeps moving. OnAutoHide opens
 * the prolongation popup.
 */
using System;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Effects;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
  public class AutoHideContext : RefreshableContext
  {
    public readonly StringProperty AutohideTimer = new StringProperty();

    public readonly BoolProperty AutoHideIsActive = new BoolProperty();

    public readonly BoolProperty ShowAutohide = new BoolProperty();

    private UserRef<EffectItem> _effect;

    private bool _allowed;

    public AutoHideContext()
    {
    }

    /// <summary>
    /// Callers set this flag before refreshes. Refresh reads it, and while it is false the control
    /// stays hidden even with the feature enabled.
    /// </summary>
    public void AllowToShowAutohide(bool allowed)
    {
      _allowed = allowed;
    }

    protected override void Subscribe(UserReadContext user)
    {
      if (AppModel.Settings.Features.UnitAutoHideEnabled)
      {
        Subscriber.Enable(user.Effect.OnEffectsChanged);
      }
    }

    protected override void Refresh(UserReadContext user)
    {
      if (!AppModel.Settings.Features.UnitAutoHideEnabled || !_allowed)
      {
        ShowAutohide.Set(false);
      }
      else
      {
        // The reference is cached in _effect because RefreshOnNormalized calls RefreshAutohide
        // without looking the effect up again.
        _effect = UserRef.Make(user, user.Effect.GetActiveEffect(EffectTypeId.UserAutoMoveTroopsBunker, user.Id));
        if (_effect.IsNull)
        {
          // With no active effect the control shows only if the effect can still be prolonged, so
          // the user is offered a way to start it.
          ShowAutohide.Set(BlackMarketItemHelper.IsAutoHideProlongable(user));
        }
        RefreshAutohide(user);
      }
    }

    protected override void RefreshOnNormalized(UserReadContext user)
    {
      RefreshAutohide(user);
    }

    private void RefreshAutohide(UserReadContext user)
    {
      EffectItem _effect_ = _effect.Get(user);
      // Remaining time is the effect's Until minus server time, and zero when there is no effect
      // or no active state. For example, Until 90 seconds ahead gives 1:30 and active; once Until
      // has passed the span is negative and the effect counts as inactive.
      TimeSpan _speedupTimeLast_ = (_effect_ == null || _effect_.ActiveState == null) ? TimeSpan.Zero : _effect_.ActiveState.Until - AppModel.ServerTime.UtcNow;
      bool isActive = _speedupTimeLast_.TotalSeconds > 0;
      // Showing the control and switching normalized refreshes run only when Set returns true. The
      // timer text below is updated on every call.
      if (this.AutoHideIsActive.Set(isActive))
      {
        if (isActive)
        {
          this.ShowAutohide.Set(true);
          this.Subscriber.EnableOnNormalized(user);
        }
        else
        {
          this.ShowAutohide.Set(BlackMarketItemHelper.IsAutoHideProlongable(user));
          this.Subscriber.DisableOnNormalized();
        }
      }
      AutohideTimer.Set(FormatHelper.GetDateTimeString(_speedupTimeLast_));
    }

    public void OnAutoHide()
    {
      AppViewModel.Popups.Open(PopupType.EffectProlongationPopup, new ProlongationPopupContext.State
      {
        EffectType = EffectTypeId.UserAutoMoveTroopsBunker
      });
    }
  }
}
