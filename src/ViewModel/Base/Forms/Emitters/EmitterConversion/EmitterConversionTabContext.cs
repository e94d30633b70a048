/*
 * Builds the view state for mutating troops that are held in an emitter tower. Set stores the
 * location reference, and Refresh reads the tower's antigen, its level and the member's alliance
 * permission to fill the troop list, the text for the available groups and the antigen figures.
 * RefreshParameters is handed to Troops.GetTroopsList as a callback; it captures the selected
 * troops, recomputes the antigen and re-applies the amount limits. OnClickMutate sends a
 * MutateTroopsCmd with the troops that the callback captured. On success the command marks the
 * context dirty, so Refresh rebuilds everything.
 */
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Locations;
using Assets.Model.Base.Gameplay.Locations.Towers.Commands;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.Emitters.EmitterConversion
{
    public class EmitterConversionTabContext : RefreshableContext
    {
        /// <summary>
        /// Item contexts built from Troops.GetTroopsList. The helpers read this list both to sum
        /// the antigen and to restrict the troop amounts.
        /// </summary>
        public readonly Collection<TroopItemContext> TroopsList = new Collection<TroopItemContext>();

        public readonly TroopsContext Troops = new TroopsContext();
        public readonly StringProperty AvailableGroupsInfo = new StringProperty();
        public readonly StringProperty AvailableGroupsListText = new StringProperty();
        public readonly BoolProperty ShowAvailableTroops = new BoolProperty();
        public readonly IntProperty Antigen = new IntProperty();
        public readonly IntProperty TotalAntigen = new IntProperty();
        public readonly BoolProperty MutationAvailability = new BoolProperty();
        public readonly BoolProperty ShowMessage = new BoolProperty();
        public readonly StringProperty Message = new StringProperty();

        /// <summary>
        /// Assigned only by Set. Refresh and RefreshParameters do nothing while it is null.
        /// </summary>
        private UserRef<Location> _emitterRef;
        /// <summary>
        /// Set only by RefreshParameters and cleared at the start of every Refresh. After a
        /// refresh, OnClickMutate therefore passes null to the helper until a new selection
        /// arrives.
        /// </summary>
        private Troops _selectedTroops;
        /// <summary>
        /// True between the command's start and finish callbacks. It is passed to
        /// CheckIsMutationAllowed so that a second click made while the command runs can be
        /// rejected.
        /// </summary>
        private bool _isConvertionInProgress;
        /// <summary>
        /// Copied from the emitter on every Refresh, so OnClickMutate can build the command without
        /// a user context.
        /// </summary>
        private long _emitterId;
        private float _selectedAntigen;

        public EmitterConversionTabContext()
        {

        }

        /// <summary>
        /// Only stores the reference. Tower data is read on the next Refresh.
        /// </summary>
        public void Set(UserRef<Location> location)
        {
            _emitterRef = location;
        }

        /// <summary>
        /// Registers the location, unit, troop and alliance events; changes to these can alter the
        /// emitter's troops or the member's antigen permission.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable(user.Locations.LocationsChanged);
            Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
            Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
            Subscriber.Enable<Troops>(user.Troops.OnTroopsChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_emitterRef.IsNull)
                return;

            var emitter = _emitterRef.Get(user);
            // A location without tower data is skipped, and every property keeps its previous
            // value.
            if (emitter.GameData.TowerData == null)
                return;

            _emitterId = emitter.Id;
            var antigen = emitter.GameData.TowerData.Antigen;

            // Dropped so that no stale selection can be mutated until RefreshParameters runs
            // again.
            _selectedTroops = null;

            // The permission is checked for the rank of the current alliance member.
            bool permitionExistance = user.Alliance.Permissions.HasPermission(user.Alliance.CurrentMember.RankId, AlliancePermissionType.Antigen);
            int horLvl = emitter.GameData.TowerData.Level;

            // Allowed only when the antigen is non-zero, the level is not 1 and the member has the
            // permission. For example, antigen 0 at level 3 gives Forbidden, and antigen 5 at
            // level 1 also gives Forbidden.
            var troopMutationType = !(Math.Abs(antigen) < double.Epsilon) && horLvl != 1 && permitionExistance ? TroopMutationType.Allowed : TroopMutationType.Forbidden;

            var noTroops = Localizer.Instance.Localize("forms-emitter-convertionTab-noTroopsDescription");
            Troops.Set(user, TroopsInEmitterHelper.GetTroopsInEmitter(user, emitter), horLvl, troopMutationType, noTroops);

            // RefreshParameters is passed in as the callback, which ties later selection changes
            // back to this context.
            var troopsList = Troops.GetTroopsList(user, null, RefreshParameters);
            TroopsList.Set(troopsList);
            // The amounts are limited on the freshly built list before any selection callback has
            // run.
            TroopsConversionHelper.RestrictrTroopsAmount(user, TroopsList, emitter, -1);

            SetAvailableTroopsGroupText(horLvl);

            float selectedAntigen = TroopsParametersHelper.GetTroopsAntigen(user, TroopsList);
            // Both antigen values are truncated to int, so a tower holding 0.9 antigen counts as 0
            // and shows the message for missing antigen.
            SetAntigenParams(permitionExistance, (int)emitter.GameData.TowerData.Antigen, (int)selectedAntigen);

            // This flag is stricter than troopMutationType. With antigen 0.5, level 2 and the
            // permission, the type is Allowed, but (int)0.5 is 0, so mutation stays unavailable;
            // an empty troop list also makes it false.
            MutationAvailability.Set(troopMutationType == TroopMutationType.Allowed
                                    && troopsList.Count > 0
                                    && permitionExistance
                                    && (int)emitter.GameData.TowerData.Antigen > 0);
        }

        /// <summary>
        /// Level 1 hides the block. Each level from 2 to 5 adds one more group, so level 4 lists
        /// Catapult, MagicCatapult and Troll, and any level above 5 lists all four.
        /// </summary>
        private void SetAvailableTroopsGroupText(int emitterlevel)
        {
            if (emitterlevel == 1)
            {
                ShowAvailableTroops.Set(false);
                return;
            }

            ShowAvailableTroops.Set(true);
            var groups = new List<int>();
            if (emitterlevel >= 2)        
                groups.Add((int)TroopIcon.Catapult);
		    if (emitterlevel >= 3)
                groups.Add((int)TroopIcon.MagicCatapult);
		    if (emitterlevel >= 4)
                groups.Add((int)TroopIcon.Troll);
		    if (emitterlevel >= 5)
                groups.Add((int)TroopIcon.Ghost);

            // groups[0] is read without a check; only a level of 2 or more puts Catapult there.
            // The later names are prefixed with ", ", so the text has no trailing separator.
            var availableGroupsListText = new StringBuilder(Localizer.Instance.Localize(TroopsLocalizationHelper.GetTroopsGroupIdTitle(groups[0])));

            for (var i = 1; i < groups.Count; i++)
            {
                availableGroupsListText.Append(", ").Append(Localizer.Instance.Localize(TroopsLocalizationHelper.GetTroopsGroupIdTitle(groups[i])));
            }

            AvailableGroupsListText.Set(availableGroupsListText.ToString());
            // The capability text takes the emitter level as its format argument.
            AvailableGroupsInfo.Set(Localizer.Instance.Localize("forms-emitter-convertionTab-emitterConvertionCapability", emitterlevel));
        }

        /// <summary>
        /// The permission is checked before the antigen, so a member without the permission sees
        /// that message even when the antigen is 0. In both message branches, Antigen and
        /// TotalAntigen keep their previous values.
        /// </summary>
        private void SetAntigenParams(bool permitionExistance, int emitterAntigen, int troopsAntigen)
        {
            if (!permitionExistance)
            {
                Message.SetLocalizedValue("forms-emitter-convertionTab-nopermitionForTroopsConvertion");
                ShowMessage.Set(true);
            }
            else if (emitterAntigen <= 0)
            {
                Message.SetLocalizedValue("forms-emitter-convertionTab-noBloodOfChaos");
                ShowMessage.Set(true);
            }
            else
            {
                ShowMessage.Set(false);
                Antigen.Set(troopsAntigen);
                TotalAntigen.Set(emitterAntigen);
            }
        }

        /// <summary>
        /// Selection callback. Unlike Refresh, it passes true for the permission, and it forwards
        /// sotId to the amount restriction where Refresh passes -1.
        /// </summary>
        private void RefreshParameters(UserReadContext user, int sotId)
        {
            if (_emitterRef.IsNull)
                return;

            var troops = Troops.GetAllSelectedTroops();
            // Stored so that OnClickMutate sends exactly the troops selected here.
            _selectedTroops = TroopsSendingHelper.GetTroops(troops);

            var emitter = _emitterRef.Get(user);

            _selectedAntigen = TroopsParametersHelper.GetTroopsAntigen(user, TroopsList);

            SetAntigenParams(true, (int)emitter.GameData.TowerData.Antigen, (int)_selectedAntigen);

            TroopsConversionHelper.RestrictrTroopsAmount(user, TroopsList, emitter, sotId);
        }

        public void OnClickMutate()
        {
            // The helper decides from the captured selection and the in-progress flag, and the
            // click is ignored when it refuses.
            if (!TroopsConversionHelper.CheckIsMutationAllowed(_selectedTroops, _isConvertionInProgress))
                return;

            var command = new MutateTroopsCmd(_emitterId, _selectedTroops);
            // The flag brackets the command's run. MarkAsDirty is called only on success, so a
            // failed mutation leaves the shown list and antigen unchanged.
            command
                .IfStarting(cmd => _isConvertionInProgress = true)
                .IfFinished(cmd => _isConvertionInProgress = false)
                .IfOk(cmd => MarkAsDirty())
                .Execute();
        }
    }
}
