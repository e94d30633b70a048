/*
 * Menu popup for one global map location note. Refresh fills the view data, the occupant,
 * ownership and production speed; the view and mine index are rebuilt only when NoteChanged is
 * set. For mine notes, Subscribe also turns on RefreshOnNormalized, which updates the expiry time,
 * remaining resources and collection progress. The attack, reinforcement and intelligence handlers
 * close the menu and open the troop sending form for this location. CollectMineResources runs a
 * command and marks the context dirty on success, so that it refreshes again.
 */
namespace Assets.ViewModel.Base.Popups.GlobalMap
{
  using Assets.Model.Base;
  using Assets.Model.Base.Common.Localization;
  using Assets.Model.Base.Gameplay;
  using Assets.Model.Base.Gameplay.Alliances.Notes;
  using Assets.Model.Base.Gameplay.Locations;
  using Assets.Model.Base.Gameplay.Locations.Mines;
  using Assets.Model.Base.Gameplay.Locations.Notes;
  using Assets.Model.Base.Gameplay.Static;
  using Assets.Model.Base.Gameplay.Static.Data;
  using Assets.Model.Base.Gameplay.Troops;
  using Assets.Model.Base.Gameplay.Users.Notes;
  using Assets.ViewModel.Base.Common.Contextes.Core;
  using Assets.ViewModel.Base.Common.Misc;
  using Assets.ViewModel.Base.Common.Navigation;
  using Assets.ViewModel.Base.Controls;
  using Assets.ViewModel.Base.Controls.MainScene.Map;
  using Assets.ViewModel.Base.Forms.CommandCenter;
  using Assets.ViewModel.Base.Forms.CommandCenter.Locations;
  using Assets.ViewModel.Base.Forms.TroopsSending;
  using System;

  public class GlobalMapLocationMenuContext : GlobalMapMenuContext<LocationNote>
  {
    /// <summary>
    /// The user's Location for this note, resolved in Refresh; it may be null, and both users of it
    /// check for that.
    /// </summary>
    private Location _currentLcoation;

    public readonly Property<GlobalMapLocationContext.LocationView> View = new Property<GlobalMapLocationContext.LocationView>();
    public readonly IntProperty MineTypeIndex = new IntProperty();
    public readonly StringProperty ResourceCapacity = new StringProperty();
    public readonly StringProperty ExpireTime = new StringProperty();
    public readonly BoolProperty IsUserOwner = new BoolProperty();
    public readonly StringProperty OccupantName = new StringProperty();
    public readonly StringProperty OccupantAllianceName = new StringProperty();
    public readonly BoolProperty IsOccupied = new BoolProperty();
    public readonly AvatarContext Avatar = new AvatarContext();
    public readonly LocationProgressContext LocationProgress = new LocationProgressContext();
    public readonly StringProperty ProductionSpeed = new StringProperty();

    public GlobalMapLocationMenuContext()
      : base()
    {
    }

    protected override bool NullableState { get { return false; } }

    protected override void Subscribe(UserReadContext user)
    {
      // Only mine notes enable normalized refreshes, so the timer-driven values below update only
      // for mines.
      if (this.Note.IsMine)
      {
        this.Subscriber.EnableOnNormalized(user);
      }

      // Opening alliance info from the occupant's emblem closes this menu.
      this.Avatar.AllianceEmblem.AllianceInfoOpening += this.ClosePopup;
    }

    protected override void RefreshOnNormalized(UserReadContext user)
    {
      if (!this.Note.IsMine) return;

      // When no stop time is returned, ExpireTime keeps its previous text.
      var leftTime = AppModel.LocationNotes.GetLeftMineStopTime(this.Note);

      if (null != leftTime)
      {
        this.ExpireTime.Set(FormatHelper.GetDateTimeString(leftTime.Value));
      }

      // Remaining resources are rounded to a whole number and shown against the total; 1234.6 left
      // of 5000 shows "1234/5000" only after rounding to "1235/5000".
      this.ResourceCapacity.Set(string.Format("{0}/{1}",
        Math.Round(user.Locations.GetMineRemainingResources(this.Note)),
        this.Note.MineInfo.ResourceTotal
      ));

      // Progress is refreshed here only when the user owns the mine and Refresh has resolved its
      // location.
      if (this.IsUserOwner.Value && null != this._currentLcoation)
      {
        this.LocationProgress.Set(user, this._currentLcoation);
      }
    }

    protected override void Refresh(UserReadContext user)
    {
      // A non-mine note that has just changed only gets an Artifact view. The method returns
      // before base.Refresh, so NoteChanged is not cleared on this path.
      if (!this.Note.IsMine && this.NoteChanged)
      {
        this.View.Set(
          new GlobalMapLocationContext.LocationView()
          {
            Kind = MineKindId.Artifact
          }
        );

        return;
      }

      // Kept for the Level shown in the view below.
      var staticData = StaticData.Current.MineData.GetMineType(this.Note.MineInfo.TypeId);
      this._currentLcoation = user.Locations[this.Note.Id];

      // When the occupant's user note is not loaded, none of the occupant fields are touched.
      if (this.Note.OccupantUserId.HasValue)
      {
        var occupantUserNote = AppModel.UserNotes[this.Note.OccupantUserId.Value];

        if (null != occupantUserNote)
        {
          this.Avatar.Set(occupantUserNote);
          this.IsOccupied.Set(true);
          // The user owns the location when the occupant's id equals the reading user's id.
          this.IsUserOwner.Set(occupantUserNote.Id == user.Id);

          if (this.IsUserOwner.Value)
          {
            // The hourly rate is rounded up before display, so 12.1 per hour shows as "13"
            // followed by the localized unit text.
            var speed = Math.Ceiling(user.Locations.GetMineResourcePerHour(this.Note));
            this.ProductionSpeed.Set(string.Format("{0} {1}", speed,
              Localizer.Instance.Localize("forms-commandCenter-locationsMeasureUnitsPerHour")));
            this.LocationProgress.Set(this.Note);
          }

          this.OccupantName.Set(string.Format("{0} {1}",
            Localizer.Instance.Localize("controls-globalMapLocationMenu-occupiedByPlayer"),
            occupantUserNote.SectorName));

          if (occupantUserNote.AllianceId.HasValue)
          {
            var occupantAllianceNote = AppModel.AllianceNotes[occupantUserNote.AllianceId.Value];

            if (null != occupantAllianceNote)
            {
              this.OccupantAllianceName.Set(string.Format("{0} {1}",
                Localizer.Instance.Localize("controls-globalMapLocationMenu-occupantAlliance"),
                occupantAllianceNote.Name));
            }
          }
        }
      }
      else
      {
        // With no occupant, only the two flags are cleared; the names and avatar keep their
        // earlier values.
        this.IsUserOwner.Set(false);
        this.IsOccupied.Set(false);
      }


      // View data is rebuilt only when the note changed, because it does not depend on user state.
      if (this.NoteChanged)
      {
        var mineType = StaticData.Current.MineData.GetMineType(this.Note.MineInfo.TypeId);

        // An unknown mine type returns before base.Refresh, which also leaves NoteChanged set.
        if (null == mineType)
          return;

        this.View.Set(new GlobalMapLocationContext.LocationView()
        {
          Kind = mineType.Kind,
          LocationName = this.Note.Name,
          Level = staticData.Level,
          MapPos = LocationsHelper.GetMapPosString(this.Note.MapPos)
        });

        if (mineType.Kind != MineKindId.Biochips)
        {
          // Kinds other than Biochips use the kind value alone as the index.
          this.MineTypeIndex.Set((int)mineType.Kind);
        }
        else
        {
          // Biochips indices are offset by level: level 1 gives the kind value itself, and level 3
          // gives the kind value plus 2.
          this.MineTypeIndex.Set((int)mineType.Kind + mineType.Level - 1);
        }
      }

      // base.Refresh clears NoteChanged, so it has to run after the checks above that read the
      // flag.
      base.Refresh(user);
    }

    public void OnAttack()
    {
      this.DoAction(TroopsOrderId.Occupation);
    }

    public void OnReinforcement()
    {
      this.DoAction(TroopsOrderId.Reinforcement);
    }

    public void OnIntelligence()
    {
      this.DoAction(TroopsOrderId.Intelligence);
    }

    public void DoAction(TroopsOrderId orderId)
    {
      // The menu closes before the form opens, whichever order is requested.
      this.ClosePopup();

      AppViewModel.Forms.Open(FormType.TroopsSendingForm,
        new TroopsSendingContext.State()
        {
          FilterSettings = new Assets.Model.Base.Gameplay.Troops.TroopsFilterHelper.FilterSettings()
          {
            OwnerId = AppModel.UserId,
            TargetId = -this.NoteId,
            MapObjTypeId = Assets.Model.Base.Gameplay.Units.MapObjectTypeId.UserOrLocation,
          },
          Filter = new Assets.Model.Base.Gameplay.Troops.TroopsFilterHelper.Filter()
          {
            CategoryFilter = Assets.Model.Base.Gameplay.Troops.TroopsFilterCategories.ThisUserAll,
          },
          OrderId = orderId,
          SelectedBunkerTroops = null,
          SelectedSectorTroopsPayload = null,
          FromGlobalMap = true,
        });
    }

    public void CollectMineResources()
    {
      // Does nothing unless the progress context reports that resources are ready to collect.
      if (!this.LocationProgress.AvailableToCollect.Value)
      {
        return;
      }

      if (this._currentLcoation != null)
      {
        var cmd = new CollectMineResourcesCmd(this._currentLcoation);

        cmd.IfOk(
          cmdResult =>
          {
            // A successful collection marks the context dirty, so it refreshes again.
            this.MarkAsDirty();
          }
        ).Execute();
      }
    }

    public override void ClosePopup()
    {
      Close(true);
    }
  }
}
