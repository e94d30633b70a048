/*
 * Static helpers for the troops sending flow. They gate opening the sending form behind
 * robbery-count, resource-limit and novice-protection checks, and turn the selector values of
 * TroopItemContext lists into Id-to-count dictionaries and TroopsPayload objects. They also route
 * the UI after a send. CheckAndOpenRobbery leads through OpenDialog or OpenTroopsSending into
 * CheckAndWarnNewbie, which runs a caller-supplied action only once its checks pass or the user
 * confirms. Dictionary helpers split, merge and sum the counts, and several helpers take a bunker
 * flag that filters items by their MarkedAsBunker value.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Gameplay.Units;
using Assets.Model.Base.Gameplay.Units.Payloads;
using Assets.Model.Base.Gameplay.Users.Notes;

using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Forms;
using Assets.ViewModel.Base.Forms.CommandCenter;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Forms.TroopsInfo.TroopItem;
using Assets.ViewModel.Base.Forms.TroopsSending;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Common.Misc
{
    public static class TroopsSendingHelper
    {
        /// <summary>
        /// Runs two checks in order, each ending in a warning dialog on failure. The first is the
        /// user's robbery counter (zero or below fails) and the second is CanRobResources for the
        /// target note. Neither check blocks for good, because confirming either warning still
        /// opens the robbery sending form.
        /// </summary>
        public static void CheckAndOpenRobbery(UserNote userNote, TroopsSendingContext.State state)
        {
            bool robberiesNotExists;
            // The counter is read inside its own using block so the read context is disposed
            // before any dialog opens.
            using (var user = AppModel.ReadUserOrUseCurrent())
                robberiesNotExists = user.Units.RobberyCounter <= 0;
            if (robberiesNotExists)
            {
                OpenDialog(Localizer.Instance.Localize("popups-robberiesCountPopup-robberiesCountZero"), userNote, state);
                return;
            }

            bool resourceNotExist;
            // This check goes through EditUser rather than ReadUserOrUseCurrent, and the result is
            // copied out before the context is disposed.
            using (var user = AppModel.EditUser())
                resourceNotExist = !user.Units.CanRobResources(userNote.Id);
            if (resourceNotExist)
            {
                OpenDialog(Localizer.Instance.Localize("popups-robberiesCountPopup-resourceLimitReached"), userNote, state);
                return;
            }

            OpenTroopsSending(TroopsOrderId.Robbery, userNote, state);
        }

        /// <summary>
        /// Shows an OK/Cancel warning. OK still leads to the robbery sending form through the
        /// newbie check, and Cancel does nothing.
        /// </summary>
        private static void OpenDialog(string message, UserNote userNote, TroopsSendingContext.State state)
        {
            AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok | DialogResult.Cancel, true, result =>
            {
                if (result == DialogResult.Ok)
                    OpenTroopsSending(TroopsOrderId.Robbery, userNote, state);
            });
        }

        /// <summary>
        /// Every route here opens TroopsSendingForm with the caller's state, but only after
        /// CheckAndWarnNewbie lets the action run.
        /// </summary>
        private static void OpenTroopsSending(TroopsOrderId orderId, UserNote userNote, TroopsSendingContext.State state)
        {
            CheckAndWarnNewbie(userNote, orderId, () => AppViewModel.Forms.Open(FormType.TroopsSendingForm, state));
        }

        /// <summary>
        /// Decides whether to run the action directly, block it with an error popup, or ask for a
        /// Yes/No confirmation first. A null note returns without running the action.
        /// </summary>
        public static void CheckAndWarnNewbie(UserNote note, TroopsOrderId orderId, System.Action action)
        {
            if (note == null)
                return;
            #region Fields
            bool isAttackingUserUnderNoviceProtection;
            bool isTargetUserUnderNoviceProtection;
            bool isAttackingOnEnemyUser;
            // True only for Intelligence, Robbery and Occupation orders. No other order reaches
            // the blocking or confirming branches.
            bool isAttackingOnUserUnderNoviceProtection = (orderId == TroopsOrderId.Intelligence)
                || (orderId == TroopsOrderId.Robbery)
                || (orderId == TroopsOrderId.Occupation);
            #endregion
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // Holds the negation of the reading user's own protection check, so it is true
                // when that user is not under novice protection.
                isAttackingUserUnderNoviceProtection = !user.Experience.IsUserUnderNoviceProtection();
                isTargetUserUnderNoviceProtection = AppModel.UserNotes.IsUserUnderNoviceProtection(note);
                isAttackingOnEnemyUser = user.KnownUsers != null && user.KnownUsers.IsEnemy(note.Id);
            }
            // This branch is entered unless all three user flags are false and the order is one of
            // the three listed. In that case, a Robbery against an unprotected, non-enemy target
            // by a protected user falls through to the confirmation below.
            if (isAttackingUserUnderNoviceProtection || isTargetUserUnderNoviceProtection || isAttackingOnEnemyUser ||
                !isAttackingOnUserUnderNoviceProtection)
            {
                // Blocks when the reading user is unprotected, the target is protected, the target
                // is not an enemy and the order is one of the three. Every other case entering
                // this branch, such as any enemy target or a non-listed order, runs the action at
                // once.
                if (isAttackingUserUnderNoviceProtection && isTargetUserUnderNoviceProtection != false
                    && !isAttackingOnEnemyUser && isAttackingOnUserUnderNoviceProtection)
                {
                    AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContext.State
                    {
                        Message = Localizer.Instance.Localize("Generic_UserIsUnderElderProtection"),
                        Buttons = ErrorDialogResult.Ok
                    });
                }
                else
                {
                    action();
                }

                return;
            }

            // Reached only when the sender is protected and attacks an unprotected non-enemy with
            // one of the three orders. The action runs only on Yes.
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-attakingOnSkilledUserPopup-attakingOnSkilledUser"),
                DialogResult.Yes | DialogResult.No, true, result =>
                {
                    if (result == DialogResult.Yes)
                        action();
                });
        }

        /// <summary>
        /// Returns a localization key, not localized text, so callers must pass it through the
        /// localizer themselves.
        /// </summary>
        public static string GetSendButtonText(bool forward)
        {
            return forward ? "forms-common-buttonSendTroops" : "forms-common-buttonReturnTroops";
        }

        public static string GetCapabilityText(TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId)
        {
            // Shows the resource-capacity label only when GetShowCapacityFlag holds, and the
            // troops-amount label otherwise.
            return GetShowCapacityFlag(orderId, mapObjectTypeId, targetId) ?
                Localizer.Instance.Localize("forms-troopsSending-resourceCapacity") : Localizer.Instance.Localize("forms-troopsSending-troopsAmount");
        }

        /// <summary>
        /// Uses the same flag as GetCapabilityText, so the label and the number always describe the
        /// same quantity.
        /// </summary>
        public static double GetCapabilityValue(UserReadContext user, TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId, Troops troops)
        {
            return GetShowCapacityFlag(orderId, mapObjectTypeId, targetId) ? TroopsParametersHelper.GetTotalResCapacity(user, troops) : TroopsParametersHelper.GetTotalTroopsAmount(user, troops);
        }

        public static bool GetShowCapacityFlag(TroopsOrderId orderId, MapObjectTypeId mapObjectTypeId, long targetId)
        {
            // Robbery against a UserOrLocation target with a positive id, for example (Robbery,
            // UserOrLocation, 42), gives true. Any other order, map type, or id of zero or below
            // gives false.
            return (orderId == TroopsOrderId.Robbery) && (mapObjectTypeId == MapObjectTypeId.UserOrLocation) && (targetId > 0);
        }

        public static bool CheckTroopsSelection(TroopsPayload troopspayload)
        {
            // Returns true as soon as something is selected. Otherwise it shows the choose-troops
            // message and returns false.
            if (!CheckIfNoTroopsWereSelected(troopspayload))
                return true;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-chooseTroops"), DialogResult.Ok);
            return false;
        }

        /// <summary>
        /// Check if troops were selected (written amount=0)
        /// </summary>
        public static bool CheckIfNoTroopsWereSelected(TroopsPayload troopsPayloads)
        {
            // Counts dictionary keys, not values, so a payload holding {5: 0} counts as a
            // selection. The Id-to-count builders in this class only add entries with a positive
            // selector value.
            return ((troopsPayloads == null)
                    || ((troopsPayloads.Troops == null) || (troopsPayloads.Troops.CountByType.Count == 0)));
        }

        /// <summary>
        /// Always returns false, whichever message it shows.
        /// </summary>
        public static bool OnConsumptionLimitWasReached(UserReadContext user)
        {
            // The technology id 1099 is the same id later passed to TechInfoContext.State.
            SceneObject techWarSchooling = user.Technologies[1099];

            // An upgrade hint is offered only while this technology exists and is below its max
            // level. Otherwise only a plain limit message appears.
            if ((techWarSchooling != null) && (techWarSchooling.Level != techWarSchooling.MaxLevel))
            {
                // The technology type name is passed both to Localize and to string.Format.
                string msg = string.Format(Localizer.Instance.Localize("forms-troopsSending-consumptionLimitWasExceeded-upgradeMilitaryTech", techWarSchooling.Type.Name), techWarSchooling.Type.Name);
                string btnName = Localizer.Instance.Localize("forms-troopsSending-alertButton-upgradeTechnology");
                AppViewModel.Dialogs.OpenMessageBox(msg, DialogResult.Ok | DialogResult.Cancel, true, res =>
                {
                    // The tech info form opens on the Cancel result, with the custom button name
                    // passed as the dialog's last argument.
                    if (res == DialogResult.Cancel)
                        AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(1099));
                }, btnName);
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-troopsSending-consumptionLimitWasExceeded"), DialogResult.Ok);
            }

            return false;
        }

        /// <summary>
        /// Get direction of Bunker(true) related with Command Center(false)
        /// </summary>
        public static bool GetDirectionType(TroopsFilterCategories filter)
        {
            // Returns false for exactly five filter categories (the other-sector, bunker, ally,
            // ally-in-emitter and all-in-emitter ones) and true for every other filter.
            return ((filter != TroopsFilterCategories.ThisUserInOtherSector) && (filter != TroopsFilterCategories.ThisUserInBunker)
                && (filter != TroopsFilterCategories.AllyUnit) && (filter != TroopsFilterCategories.AllyUnitInEmitter)
                && (filter != TroopsFilterCategories.AllUnitsInEmitter));
        }

        /// <summary>
        /// Get bunker functionality flag
        /// </summary>
        public static bool IsBunkerFunctionality(TroopsOrderId orderId, TroopsFilterCategories filter)
        {
            // True for a Bunker order, or when the filter shows the user's own troops in the
            // bunker, whatever the order.
            return (orderId == TroopsOrderId.Bunker) || (filter == TroopsFilterCategories.ThisUserInBunker);
        }

        /// <summary>
        /// Sector troops(in Sender's Command Center) are necessary to show
        /// </summary>
        /// <param name="filter">Target troops</param>
        /// <param name="targetId">Sector Id</param>
        /// <returns>Sector troops(in Sender's Command Center) are necessary to show</returns>
        public static bool AreBunkerTroopsNecessaryToShow(TroopsFilterCategories filter, long targetId)
        {
            // Only the Regular and ThisUserAll filters qualify, and only when the target id is not
            // the current user's own id.
            return ((filter == TroopsFilterCategories.Regular) || (filter == TroopsFilterCategories.ThisUserAll)) && (targetId != AppModel.UserId);
        }

        /// <param name="towerUnitSlotId">Can be null</param>
        public static TroopsPayload CreateSelectedTroopsPayload(Dictionary<int, long> troopsCountByType, TroopsOrderId orderId, int? towerUnitSlotId)
        {
            // A null dictionary gives a null payload. An empty one still gives a payload, which
            // CheckIfNoTroopsWereSelected then treats as no selection.
            if (troopsCountByType == null)
                return null;

            // The payload keeps the order and the optional tower slot id alongside the troops
            // built from the counts.
            Troops troops = GetTroops(troopsCountByType);

            return new TroopsPayload
            {
                Order = orderId,
                Troops = troops,
                SlotId = towerUnitSlotId
            };
        }

        public static TroopsPayload GetSelectedTroopsPayload(IEnumerable<TroopItemContext> troops, bool? needSectorTroops, TroopsOrderId orderId, int? towerUnitSlotId)
        {
            // Builds the counts with the bunker-mark filter of GetSelectedTroopsDictionary. A null
            // troops sequence therefore gives a null payload.
            var troopsCountByType = GetSelectedTroopsDictionary(troops, needSectorTroops);
            var troopsPayload = CreateSelectedTroopsPayload(troopsCountByType, orderId, towerUnitSlotId);
            return troopsPayload;
        }

        /// <summary>
        /// Pushes the payload's counts back into matching items. A null needBunkerSelection matches
        /// every item, and a value matches only items whose MarkedAsBunker equals it.
        /// </summary>
        public static void SelectCustomTroops(Collection<TroopItemContext> troops, TroopsPayload troopsPayloadForSelection, bool? needBunkerSelection)
        {
            if (troopsPayloadForSelection == null || troopsPayloadForSelection.Troops.IsEmpty)
                return;

            var troopsForSelection = troopsPayloadForSelection.Troops.CountByType;
            
            // Only items whose Id is a key of the payload are touched. The long count is cast to
            // int before it is applied.
            foreach (TroopItemContext item in troops.Where(t => (!needBunkerSelection.HasValue || (t.MarkedAsBunker == needBunkerSelection.Value && needBunkerSelection.HasValue)) && troopsForSelection.ContainsKey(t.Id)))
                item.SendTroop.SelectCustomTroopsAmount((int)troopsForSelection[item.Id]);
        }

        /// <summary>
        /// Collects, per item that passes CheckBunkerMark and is not entirely selected, the count
        /// still free for selection.
        /// </summary>
        public static Dictionary<int, long> GetUnselectedTroops(IEnumerable<TroopItemContext> troops, bool? markedAsBunker)
        {
            if (troops == null)
                return null;

            var resDict = new Dictionary<int, long>();
            // Expects at most one passing item per Id, since Dictionary.Add throws on a repeated
            // key.
            foreach (var troop in troops)
                if (troop.CheckBunkerMark(markedAsBunker) && !troop.SendTroop.EntirelySelected)
                    resDict.Add(troop.Id, troop.SendTroop.SpareCountForSelection);

            return resDict;
        }

        /// <summary>
        /// Ignores bunker marks and sums selector values per Id. For example, a regular item with 5
        /// and a bunker item with 3 of the same Id give 8.
        /// </summary>
        public static Dictionary<int, long> GetSelectedTroops(IEnumerable<TroopItemContext> troops)
        {
            if (troops == null)
                return null;

            var resDict = new Dictionary<int, long>();
            foreach (var troop in troops)
                if ((int)troop.SendTroop.InputSelectorValue > 0)
                {
                    if (resDict.ContainsKey(troop.Id))
                        resDict[troop.Id] += troop.SendTroop.InputSelectorValue.Value;
                    else
                        resDict.Add(troop.Id, troop.SendTroop.InputSelectorValue.Value);
                }

            return resDict;
        }

        /// <summary>
        /// Keeps only items whose Id already exists in the support group, summing their selector
        /// values per Id. A null in either input gives null.
        /// </summary>
        public static Dictionary<int, long> GetSelectedSupportGroup(IEnumerable<TroopItemContext> allRegularTroops, IDictionary<int, long> existantSupportGroupTroops, TroopsUsageType troopsUsageType)
        {
            if ((allRegularTroops == null) || (existantSupportGroupTroops == null))
                return null;

            var selectedTroops = new Dictionary<int, long>();

            foreach (TroopItemContext troop in allRegularTroops)
            {
                // In Info usage, items with a zero selector value are skipped. In other usages
                // they are kept, so an entry with a count of 0 can appear.
                if (!existantSupportGroupTroops.ContainsKey(troop.Id) || ((troopsUsageType == TroopsUsageType.Info) && (troop.SendTroop.InputSelectorValue == 0)))
                    continue;

                if (selectedTroops.ContainsKey(troop.Id))
                    selectedTroops[troop.Id] += troop.SendTroop.InputSelectorValue;
                else
                    selectedTroops.Add(troop.Id, troop.SendTroop.InputSelectorValue);
            }

            return selectedTroops;
        }

        /// <summary>
        /// Keeps the types without SupportParameters in a new dictionary, leaving the input
        /// untouched.
        /// </summary>
        public static Dictionary<SceneObjectType, TroopsCount> GetRegularTroops(Dictionary<SceneObjectType, TroopsCount> troops)
        {
            if (troops == null)
                return null;

            var result = new Dictionary<SceneObjectType, TroopsCount>();
            foreach (var troop in troops)
                if (troop.Key.TroopsInfo.SupportParameters == null)
                    result.Add(troop.Key, troop.Value);

            return result;
        }

        /// <param name="selected">Troops among regular</param>
        /// <param name="existing">Existing troops</param>
        /// <param name="res">res = Selected troops - Support troops, IDs are in both dictionaries</param>
        /// <param name="substruction">substruction = res - Sender's existing troops, IDs are just in Support troops dictionary</param>
        public static void MergeDictionary(Dictionary<int, long> selected, Dictionary<int, long> existing, 
            out Dictionary<int, long> res, out Dictionary<int, long> substruction)
        {
            // Both outputs are always new dictionaries, so an empty selection gives two empty
            // results.
            res = new Dictionary<int, long>();
            substruction = new Dictionary<int, long>();

            foreach (var select in selected)
            {
                long sub = 0;
                if (existing.ContainsKey(select.Key))
                {
                    long existamount = existing[select.Key];
                    // Takes the smaller of the selected and existing amounts. With selected {7:
                    // 10} and existing {7: 4}, res gets {7: 4} and substruction gets {7: 6}.
                    sub = (select.Value <= existamount) ? select.Value : existamount;
                    // An Id present in existing always gets a res entry, even with an amount of 0
                    // when the existing amount is 0.
                    res.Add(select.Key, sub);
                }

                // An Id missing from existing keeps its whole amount here. For example, {8: 3}
                // goes straight to substruction.
                long amount = select.Value - sub;
                if (amount > 0)
                    substruction.Add(select.Key, amount);
            }
        }

        public static Dictionary<int, long> AddTwoDictionaries(Dictionary<int, long> first, Dictionary<int, long> second)
        {
            // Copies first, so neither input is changed. For example, {1: 2} plus {1: 3, 2: 1}
            // gives {1: 5, 2: 1}.
            var result = first.ToDictionary(s => s.Key, s => s.Value);

            if (second == null)
                return result;

            foreach (var pair in second)
            {
                if (result.ContainsKey(pair.Key))
                    result[pair.Key] += pair.Value;
                else
                    result.Add(pair.Key, pair.Value);
            }

            return result;
        }

        /// <summary>
        /// Picks one follow-up screen by priority: coming from the global map closes the form, and
        /// bunker work returns to the previous form. Next, the map opens when allowed and not
        /// returning. Otherwise the command center opens on a tab chosen by troop ownership.
        /// </summary>
        public static void OnUnitSuccesfullySend(bool isBunkerFunctionality, bool isOwnTroops, UserRef<SceneObject> commandCenterRef, bool fromGlobalMap, bool isBack)
        {
            int preferredMapOpeningLevel;
            using (var user = AppModel.ReadUserOrUseCurrent())
                preferredMapOpeningLevel = user.Experience.Level;

            // The map may open only when the feature limit is set and the user's level is below
            // it. For example, level 5 with a limit of 10 opens the map, while level 10 does not.
            var canOpenGlobalMap = AppModel.Settings.Features.SendTroopsAndGoTomapLevelLimit.HasValue &&
                AppModel.Settings.Features.SendTroopsAndGoTomapLevelLimit.HasValue &&
                preferredMapOpeningLevel < AppModel.Settings.Features.SendTroopsAndGoTomapLevelLimit.Value;

            if (fromGlobalMap)
                AppViewModel.Forms.Close();
            else if (isBunkerFunctionality)
                AppViewModel.Forms.OpenPrevious();
            else if (canOpenGlobalMap && !isBack)
            {
                // The map mode is reset to Normal before the map opens, so the map does not reopen
                // in a special mode.
                AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Set(GlobalMapContext.GlobalMapStates.Normal);
                AppViewModel.MainScene.OpenMap();
                AppViewModel.Forms.Close();
            }
            else if (!isOwnTroops)
                OpenCommandCenter(commandCenterRef, CommandCenterContext.Tab.TroopsInSector);
            else
                OpenCommandCenter(commandCenterRef, CommandCenterContext.Tab.MovingUnits);

            // Runs after whichever branch was taken. If the map was left in Towers mode, it is
            // switched back to Normal and reopened.
            if (AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode != GlobalMapContext.GlobalMapStates.Towers)
                return;

            AppViewModel.MainScene.Context.GlobalMap.GlobalMapMode.Set(GlobalMapContext.GlobalMapStates.Normal);
            AppViewModel.MainScene.OpenMap();
        }

        public static void OpenCommandCenter(UserRef<SceneObject> commandCenterRef, CommandCenterContext.Tab tab)
        {
            // The reference is only checked for null. The form state carries just the tab to open.
            if (commandCenterRef.IsNull)
                return;
            AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State { TabToOpen = tab });
        }

        /// <summary>
        /// Get selected troops from app user UI's.
        /// </summary>
        /// <returns>Selected troops (TroopId, Amount) as Dictionary.</returns>
        public static Dictionary<int, long> GetSelectedTroopsDictionary(IEnumerable<TroopItemContext> troops, bool? needSectorTroops)
        {
            if (troops == null)
                return null;

            var troopsCountByType = new Dictionary<int, long>();

            // A null needSectorTroops keeps every item. A value keeps items whose MarkedAsBunker
            // differs from it, the opposite of the equality test in SelectCustomTroops. Either
            // way, only selector values above zero are kept.
            foreach (var troop in troops.Where(troop => ((!needSectorTroops.HasValue || (troop.MarkedAsBunker != needSectorTroops.Value)) || !needSectorTroops.HasValue) && ((int)troop.SendTroop.InputSelectorValue > 0)))
            {
                // Items sharing an Id have their counts summed, not overwritten.
                if (troopsCountByType.ContainsKey(troop.Id))
                    troopsCountByType[troop.Id] += troop.SendTroop.InputSelectorValue.Value;
                else
                    troopsCountByType.Add(troop.Id, troop.SendTroop.InputSelectorValue.Value);
            }

            return troopsCountByType;
        }

        public static Troops GetTroops(Dictionary<int, long> troopsCountByType)
        {
            return new Troops { CountByType = troopsCountByType };
        }

        public static void SelectCustomTroops(Collection<TroopItemContext> troopsCollection, Dictionary<int, long> customTroops, bool isBunker)
        {
            // Each entry goes to the first item with the same Id and a matching bunker mark.
            // Entries with no such item are skipped, and counts are cast to int.
            foreach (var t in customTroops)
            {
                TroopItemContext item = troopsCollection.FirstOrDefault(tr => tr.Id == t.Key && tr.MarkedAsBunker == isBunker);
                if (item == null)
                    continue;

                item.SendTroop.SelectCustomTroopsAmount((int)t.Value);
            }
        }

        /// <summary>
        /// Refreshes matching current items in place, matched by Id and bunker mark. Current items
        /// absent from newTroops are left untouched.
        /// </summary>
        public static void UpdateExistingTroopsList(UserReadContext user, Collection<TroopItemContext> currTroops, List<TroopItemContext> newTroops)
        {
            foreach (TroopItemContext troop in newTroops)
            {
                TroopItemContext existingTroops = currTroops.FirstOrDefault(t => ((t.Id == troop.Id) && (t.MarkedAsBunker == troop.MarkedAsBunker)));

                if (existingTroops == null)
                {
                    // As soon as one new troop has no match, the whole collection is replaced with
                    // newTroops and the loop stops. Items refreshed earlier in the loop are
                    // replaced as well.
                    currTroops.Set(newTroops);
                    return;
                }

                // The refresh flag is set on the incoming parameters before they are applied to
                // the existing item.
                troop.TroopParams.IsRefresh = true;
                existingTroops.Set(user, troop.TroopParams);
            }
        }

        public static void SelectAllKindIdTroops(IEnumerable<TroopItemContext> troopsCollection, TroopsKindId kindId)
        {
            // Items without a scene object type are skipped. The All kind selects the maximum
            // amount on every remaining item, and any other kind selects it only on matching
            // items.
            foreach (TroopItemContext troop in troopsCollection.Where(t => ((t.SceneObjType != null) && ((kindId == TroopsKindId.All) || (t.SceneObjType.TroopsInfo.KindId == kindId)))))
                troop.SendTroop.SelectMaxTroopsAmount();
        }
    }
}
