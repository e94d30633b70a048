/*
 * Drives a form that sends antigen from the current tower location to another occupied tower of
 * the alliance. Refresh builds the target list and selects the first target. Selecting a target
 * recomputes the received amount through the slider handler. The input and slider properties copy
 * each other through OnChange handlers, which are attached only while the form is enabled. Each
 * slider change sets TotalAntigen to the chosen amount minus the transfer penalty and updates
 * EnableSend. OnSend issues a SendAntigenCmd with the input value and marks the form dirty when
 * the command succeeds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.Emitters
{
    public class SendAntigenContext : FormContext<SendAntigenContext.State>
    {
        public class State
        {
            /// <summary>
            /// Source location of the transfer. It is resolved against the user on each Refresh and
            /// slider change, and it is passed as the sender to SendAntigenCmd.
            /// </summary>
            public UserRef<Location> LocationRef;
        }

        /// <summary>
        /// Candidate targets. Refresh wires each item's OnItemClick to SelectedEmitterChanged when
        /// it creates the item.
        /// </summary>
        public readonly Common.Contextes.Core.Collection<SmallEmittersListItemContext> Emitters = new Common.Contextes.Core.Collection<SmallEmittersListItemContext>();

        public readonly StringProperty TargetName = new StringProperty();
        /// <summary>
        /// MaxQuantity is the source tower's antigen, truncated to int. MinQuantity is 1 when there
        /// is anything to send and 0 otherwise.
        /// </summary>
        public readonly IntProperty MaxQuantity = new IntProperty();
        public readonly IntProperty MinQuantity = new IntProperty();
        /// <summary>
        /// InputSelectorValue and SliderSelectorValue hold the same amount, one as int and one as
        /// double. The slider value is rounded to the nearest integer when it is copied back to the
        /// input.
        /// </summary>
        public readonly IntProperty InputSelectorValue = new IntProperty();
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        /// <summary>
        /// Amount left after the penalty, which is the amount the target would receive.
        /// </summary>
        public readonly IntProperty TotalAntigen = new IntProperty();
        public readonly BoolProperty EnableSend = new BoolProperty();

        /// <summary>
        /// Currently highlighted target. It stays null until the list has an item; while it is
        /// null, OnSend returns early and the slider handler skips the penalty calculation.
        /// </summary>
        private SmallEmittersListItemContext _selected;

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-sendAntigen-title");
        }

        protected override void OnEnabled()
        {
            // These handlers are attached here and removed in OnDisabled, so the values are kept
            // in step only while the form is enabled.
            InputSelectorValue.OnChange += InputValueChanged;
            SliderSelectorValue.OnChange += SliderValueChanged;
        }

        protected override void OnDisabled()
        {
            InputSelectorValue.OnChange -= InputValueChanged;
            SliderSelectorValue.OnChange -= SliderValueChanged;
        }

        protected override void Refresh(UserReadContext user)
        {
            var loc = CurrentState.LocationRef.Get(user);
            ReadOnlyCollection<long> list = user.Alliance.Towers.OccupiedTowerIds;
            // With no occupied towers the target list is cleared.
            if (list == null || list.Count == 0)
            {
                Emitters.Set(null);
            }
            else
            {
                // Keeps ids other than the source that match a cached location with non-null
                // TowerData, so the Find in the projection below locates a cached location for
                // each kept id.
                Emitters.Set(
                    list.Where(
                        l => loc.Id != l && 
                        user.Locations.CachedLocations.Any(location => (location.Id == l) && (location.GameData.TowerData != null))).
                    Select(id =>
                    {
                        var item = new SmallEmittersListItemContext();
                        item.Set(
                            user,
                            CurrentState.LocationRef,
                            new UserRef<Location>(
                                user, 
                                user.Locations.CachedLocations.Find(location => location.Id == id)));
                        item.OnItemClick += SelectedEmitterChanged;
                        return item;
                    }));
            }
            // Selecting the first target also runs SliderValueChanged, which recomputes
            // TotalAntigen for the current slider value before MaxQuantity and the input are reset
            // below.
            if (Emitters.Count > 0)
            {
                SelectedEmitterChanged(Emitters.First());
            }
            // The cast truncates the stock. With 12.7 antigen, MaxQuantity is 12, MinQuantity is 1
            // and the input is set to 12. With 0 antigen, all three are 0.
            MaxQuantity.Set((int)loc.GameData.TowerData.Antigen);
            EnableSend.Set(TotalAntigen > 0);
            MinQuantity.Set(MaxQuantity <= 0? 0 : 1);
            // While the handlers are attached, this value flows on to the slider and from there to
            // TotalAntigen.
            InputSelectorValue.Set(MaxQuantity <= 0? 0 : (int)MaxQuantity);
        }

        public void OnSend()
        {
            // With no target selected, for example when there is no other occupied tower, there is
            // nothing to send to.
            if (_selected == null)
            {
                return;
            }
            // When the source tower has no antigen, a message is shown instead of sending.
            if (MaxQuantity <= 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("forms-emitterInfo-noAntigen"),
                    DialogResult.Ok);
                return;
            }
            // Sends the amount in InputSelectorValue, before the penalty, to the selected target's
            // id. MarkAsDirty runs only through IfOk.
            new SendAntigenCmd(CurrentState.LocationRef, _selected.Id, InputSelectorValue.Value).
                IfOk(cmd => MarkAsDirty()).
                Execute();
        }

        public void IncreaseSelectedQuantity()
        {
            // Rounds first so that a fractional slider position steps from the nearest whole
            // number. For example, 4.6 becomes 5 and then 6, and the value is capped at
            // MaxQuantity.
            double value = Math.Round(SliderSelectorValue.Value);
            if (value >= MaxQuantity.Value)
            {
                return;
            }
            SliderSelectorValue.Set(++value);
        }

        public void DecreaseSelectedQuantity()
        {
            int value = (int)Math.Round(SliderSelectorValue.Value);
            // Stops at MinQuantity. With MaxQuantity 0 or 1 there is no range to step down in. For
            // example, a slider at 3.4 rounds to 3 and becomes 2, and at 1 with MinQuantity 1 it
            // stays at 1.
            if ((value <= MinQuantity) || (MaxQuantity == 0) || (MaxQuantity == 1))
            {
                return;
            }
            SliderSelectorValue.Set(--value);
        }

        private void InputValueChanged()
        {
            SliderSelectorValue.Set(InputSelectorValue);
        }

        private void SliderValueChanged()
        {
            // The rounded value is echoed into the input before anything else, so the input
            // updates even when no target is selected.
            var value = (int)Math.Round(SliderSelectorValue.Value);
            InputSelectorValue.Set(value);
            if (_selected == null)
            {
                return;
            }
            // The read context is disposed at the end of the using block.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                Location enemyLoc = _selected.LocationRef.Get(user);
                Location friendLoc = CurrentState.LocationRef.Get(user);
                var mapDistance = UnitWrapperReadOnly.GetDistance(friendLoc.GameData.MapPos, enemyLoc.GameData.MapPos);
                int enemyLevel = friendLoc.GameData.TowerData.Level;
                int friendLevel = enemyLoc.GameData.TowerData.Level;
                // The tower levels are passed in source-then-target order, the same order
                // SmallEmittersListItemContext.Set uses for the penalty rate.
                var penalty = user.Locations.GetAntigenTransferPenalty(value, mapDistance, enemyLevel, friendLevel);
                // The result is truncated. For example, an amount of 10 with a penalty of 2.5
                // gives 7.
                TotalAntigen.Set((int)(value - penalty));
            }
            EnableSend.Set(TotalAntigen > 0);
        }

        private void SelectedEmitterChanged(SmallEmittersListItemContext emitter)
        {
            // The old highlight is cleared so that only one item shows as selected. The emitter
            // must be non-null because it is dereferenced right after.
            if (_selected != null)
            {
                _selected.Selected.Set(false);
            }
            _selected = emitter;
            _selected.Selected.Set(true);
            TargetName.Set(_selected.Name);
            // Recomputes TotalAntigen for the new target at the current slider value.
            SliderValueChanged();
        }

        protected override void EnableChildren()
        {
        }

        protected override void DisableChildren()
        {
        }
    }

    /// <summary>
    /// One row in the target list. Set computes the target name with its level, the rounded
    /// distance and the loss percentage once, from the source and target locations.
    /// </summary>
    public class SmallEmittersListItemContext : SimpleContext
    {
        #region Properties

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Range = new StringProperty();
        public readonly StringProperty Loses = new StringProperty();
        public readonly BoolProperty Selected = new BoolProperty();

        #endregion

        public long Id { get; private set; }

        public UserRef<Location> LocationRef { get; private set; }

        /// <summary>
        /// SendAntigenContext.Refresh assigns this handler, and OnClick passes this item to it.
        /// </summary>
        public Action<SmallEmittersListItemContext> OnItemClick;

        public void Set(UserReadContext user, UserRef<Location> sourceLocRef, UserRef<Location> destLocRef)
        {
            LocationRef = destLocRef;
            Location destLocation = destLocRef.Get(user);
            Location sourceLocation = sourceLocRef.Get(user);
            Id = destLocation.Id;
            ILocalizator localizator = Localizer.Instance;
            string level = localizator.Localize("forms-techInfo-level");
            string rangeValue = localizator.Localize("forms-radar-rangeValue");
            double distance = UnitWrapperReadOnly.GetDistance(sourceLocation.GameData.MapPos, destLocation.GameData.MapPos);
            // The level format string takes the target level and the maximum tower level as its
            // two arguments.
            Name.Set($"{destLocation.GameData.Name} ({string.Format(level, destLocation.GameData.TowerData.Level, StaticData.Current.TowerData.MaximumTowerLevel)})");
            // The distance is rounded to two decimals before it is formatted.
            Range.Set(string.Format(rangeValue, Math.Round(distance, 2)));
            // The penalty rate is a fraction scaled to a truncated percentage. For example, 0.237
            // shows as 23%.
            Loses.Set($"{(int)(user.Locations.GetAntigenTransferPenaltyRate(distance, sourceLocation.GameData.TowerData.Level, destLocation.GameData.TowerData.Level) * 100)}%");
        }

        public void OnClick()
        {
            // Without a handler, the click is ignored.
            if (OnItemClick != null)
            {
                OnItemClick(this);
            }
        }
    }
}
