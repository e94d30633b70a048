/*
 * Drives the progress bar and boost button for one quest on the quest form, reading the quest
 * state and any linked scene object or troop order from a user read context. Set picks the quest
 * and triggers a resubscribe. Subscribe then hooks quest-state changes and per-normalized-tick
 * refreshes. Refresh and RefreshOnNormalized recompute progress, visibility and boost info, and
 * turn off the tick refresh once nothing is counting down. The amount fields and the troop order
 * reference are filled by UpdateProgress and SetBoostInfo and read by the visibility, refresh-stop
 * and click logic. OnBoostClick picks a free, confirmed or form-based boost purchase from that
 * state.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Troops;
using Assets.Model.Base.Network.GameServer;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay.Quests;

#endregion

namespace Assets.ViewModel.Base.Forms.Quests
{
    public class QuestProgressContext : RefreshableContext
    {
        #region properties

        #region progress properties

        /// <summary>
        /// Bar fill as a fraction; the computing branches below clamp the done amount, so they
        /// yield 0..1. Only written while _restarted is set.
        /// </summary>
        public readonly FloatProperty ProgressValue = new FloatProperty();

		/// <summary>
		/// Seconds left on the tracked construction, as a float; the refresh methods truncate it to
		/// int to decide whether a countdown is still running.
		/// </summary>
		public readonly FloatProperty ProgressTimeLeft = new FloatProperty();

		public readonly StringProperty ProgressTitle = new StringProperty();

		#endregion

		#region boost properties

		/// <summary>
		/// True only while the quest is open and either the required object is under construction
		/// for a single-unit goal or a troop order still has time left.
		/// </summary>
		public readonly BoolProperty BoostButtonVisibility = new BoolProperty();

		public readonly StringProperty BoostCost = new StringProperty();

		public readonly BoolProperty IsEnoughRes = new BoolProperty();

		/// <summary>
		/// True when the computed boost cost is zero; OnBoostClick then buys directly with no
		/// confirmation.
		/// </summary>
		public readonly BoolProperty FreeBoost = new BoolProperty();

		/// <summary>
		/// True when the boost costs gold and the user owns no time-boost items, so clicking buys
		/// at once behind a confirmation popup instead of opening the boost form.
		/// </summary>
		public readonly BoolProperty ForceBoost = new BoolProperty();

		/// <summary>
		/// Set true when a progress title exists, despite the name.
		/// </summary>
		public readonly BoolProperty IsEmptyProgress = new BoolProperty();

		public readonly StringProperty BoostText = new StringProperty();

		#endregion

		public readonly BoolProperty ProgressVisibility = new BoolProperty();

		/// <summary>
		/// Raised after every recompute in UpdateProgressVisibility, even when the value did not
		/// change.
		/// </summary>
		public event Action<UserReadContext> OnProgressVisibilityRefreshed;

        #endregion

        #region data

        /// <summary>
        /// Gates writes to ProgressValue and ProgressTimeLeft: set by Set, cleared by
        /// UpdateProgress once a progress source reports a time left.
        /// </summary>
        bool _restarted;

        UserRef<QuestState> _questStateRef;

        /// <summary>
        /// Scene object the quest points at; Set clears it, so callers must call SetRequiredObject
        /// after Set.
        /// </summary>
        UserRef<SceneObject> _requiredUserRef;
        /// <summary>
        /// Troop order found by SetBoostInfo on the troop path; reset at the start of every
        /// SetBoostInfo call.
        /// </summary>
        UserRef<TroopsOrder> _requiredTroopOrderRef;
        /// <summary>
        /// Goal and done counts from the last UpdateProgress; both null when the chosen completion
        /// kind gives no counts, as with technology.
        /// </summary>
        int? _requiredAmount;
        int? _doneAmount;
        int? _troopOrderTypeId;
        /// <summary>
        /// Set by UpdateProgress when a troop goal needs exactly one unit; switches SetBoostInfo to
        /// the troop order price and keeps the tick refresh alive while that order runs.
        /// </summary>
        bool _troopConstructionInProgress;

        #endregion

        #region interface

        public void Set(UserRef<QuestState> questStateRef)
        {
            // Marks a fresh quest so the next progress update writes value and time left.
            _restarted = true;
            _questStateRef = questStateRef;
            _requiredUserRef.Reset();
            // Zeroes the old countdown so a stale time cannot keep the tick refresh alive for the
            // new quest.
            ProgressTimeLeft.Set(0.0f);
            MarkAsDirtyAndResubscribe();
        }

        /// <summary>
        /// Must follow Set, which resets this reference.
        /// </summary>
        public void SetRequiredObject(UserRef<SceneObject> userRef)
        {
            _requiredUserRef = userRef;
        }

        #endregion

        #region overrides

        protected override void Subscribe(UserReadContext user)
        {
            // No user, an inactive app or no quest leaves the context with no subscriptions.
            if (user == null || !AppModel.IsActive || _questStateRef.IsNull)
                return;

            var state = _questStateRef.Get(user);

            // Quests without completions get no subscription, except the final tutorial quest,
            // whose progress comes from the count of finished tutorial quests.
            if (state.Completions == null && state.PrototypeId != FluentQuestId.FinishAllTutorial) 
                return;

            Subscriber.Enable(user.Quests.QuestStateChanged, state);
            // Enables the per-tick refresh that RefreshOnNormalized later turns off once
            // countdowns end.
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (_questStateRef.IsNull)
                return;

            var state = _questStateRef.Get(user);

            // Quests without completions take the final tutorial path, which needs no boost info.
            // Returning here also keeps Completions[0] from being read on a null or empty list.
            if (state.Completions == null || state.Completions.Count == 0)
            {
                ShowFinalTutorialQuestProgress(user, state);
                return;
            }

            UpdateProgress(user, state);

            // Zero when there is no troop order or it reports no time left, so the troop condition
            // below counts as finished.
            var troopsOrderLeftTime = _requiredTroopOrderRef.IsNull ? new TimeSpan() : _requiredTroopOrderRef.Get(user).ConstructionInfo.LeftTime ?? new TimeSpan();
            var sceneObject = _requiredUserRef.Get(user);

            SetBoostInfo(user, sceneObject, state.Completions[0]);

            // Keeps ticking while the object is missing, while it is building with at least one
            // whole second left, or while a troop construction still has nonzero time; otherwise
            // the tick refresh is disabled. Example: 0.6 seconds left truncates to 0, so ticking
            // stops.
            if (sceneObject == null || (sceneObject.ConstructionInfo.IsInProgress && (int)ProgressTimeLeft.Value > 0 || _troopConstructionInProgress && Math.Abs(troopsOrderLeftTime.TotalSeconds) >= Double.Epsilon))
                return;

            Subscriber.DisableOnNormalized();
        }

        /// <summary>
        /// Full refresh on quest-state change: progress, visibility, then boost info, and stops
        /// ticking when the quest is done or time has run out.
        /// </summary>
        protected override void Refresh(UserReadContext user)
        {
            if (_questStateRef.IsNull)
                return;

            var state = _questStateRef.Get(user);

            if (state.PrototypeId == FluentQuestId.FinishAllTutorial)
                ShowFinalTutorialQuestProgress(user, state);
            else
                UpdateProgress(user, state);

            UpdateProgressVisibility(user);

            // Completions[0] is the completion used for boost pricing; a null or empty list skips
            // boost setup and leaves ticking as it was.
            var questCompletion = state.Completions == null || state.Completions.Count == 0 ? null : state.Completions[0];

            if (questCompletion == null)
                return;

            SetBoostInfo(user, _requiredUserRef.Get(user), questCompletion);

            // Time is compared truncated to whole seconds, so a value under one second counts as
            // finished.
            if (state.StateId == QuestStateId.Completed || (int)ProgressTimeLeft.Value <= 0)
                Subscriber.DisableOnNormalized();
        }

        /// <summary>
        /// Shows the bar for an open quest that is the final tutorial, whose object is building, or
        /// whose goal needs more than one unit. Example: required 3, done 1 shows it; required 1
        /// with no construction hides it.
        /// </summary>
        void UpdateProgressVisibility(UserReadContext user)
        {
            if (_questStateRef.IsNull)
            {
                ProgressVisibility.Set(false);
            }
            else
            {
                var state = _questStateRef.Get(user);
                var sceneObject = _requiredUserRef.Get(user);
                var isFinalTutorialQuest = state.PrototypeId == FluentQuestId.FinishAllTutorial;
                var isCompleted = state.StateId == QuestStateId.Completed;
                var isOnConstruction = sceneObject != null && sceneObject.ConstructionInfo.IsInProgress;
                var isMultiQuest = _doneAmount.HasValue && _requiredAmount.HasValue && _requiredAmount.Value > 1;

                ProgressVisibility.Set(!isCompleted && (isFinalTutorialQuest || isOnConstruction || isMultiQuest));
            }

            if (OnProgressVisibilityRefreshed == null)
                return;

            OnProgressVisibilityRefreshed(user);
        }

        /// <summary>
        /// Fills progress from the first completion kind found, in this order: building, troops,
        /// technology, stats, then the robbery category's battle or location raid completions.
        /// </summary>
        void UpdateProgress(UserReadContext user, QuestState state)
        {
            if (state == null)
                return;

            var quest = user.Quests[state.QuestId];

            if (quest == null)
                return;

            // Cleared first so a completion kind without counts does not keep the previous quest's
            // numbers.
            _requiredAmount = null;
            _doneAmount = null;

            var progressValue = .0f;
            var progressTitle = string.Empty;
            // Starts at zero rather than null, so branches that never query a time source still
            // count as having a time and clear _restarted.
            double? timeLeft = 0.0d;

            var requiredObject = !_requiredUserRef.IsNull ? _requiredUserRef.Get(user) : null;

            var completionByBuilding = BuildingQuestContext.GetCompletion(user, state);

            var completionByTroops = user.Quests.GetCompletion(state, c => c.ByTroops != null);

            var completionByTechnology = user.Quests.GetCompletion(state, c => c.ByTechnology != null);

            var completionByStats = user.Quests.GetCompletion(state, c => c.ByStats != null);

            var completionByBattle = user.Quests.GetCompletion(state, c => c.ByBattle != null);

            var completionByLocationRaid = user.Quests.GetCompletion(state, c => c.RaidLocation != null);

            if (completionByBuilding != null)
            {
                _requiredAmount = completionByBuilding.ByBuilding.CountRequired;
                user.Sector.GetBuildingQuestProgress(completionByBuilding, requiredObject, out progressValue, out progressTitle, out timeLeft);
                _doneAmount = completionByBuilding.ByBuilding.CountBuilt;
            }
            else if (completionByTroops != null)
			{
				_requiredAmount = (int)completionByTroops.ByTroops.CountRequired;
                user.Troops.GetTroopsQuestProgress(completionByTroops, out progressValue, out progressTitle, out timeLeft);
                _doneAmount = (int)completionByTroops.ByTroops.CountBuilt;

                // A single-unit troop goal is tracked as one troop order that can be boosted.
                if (_requiredAmount == 1 && _requiredAmount.HasValue)
                    _troopConstructionInProgress = true;
            }
            else if (completionByTechnology != null)
            {
                user.Technologies.GetTechnologyQuestProgress(completionByTechnology, requiredObject, out progressValue, out progressTitle, out timeLeft);
            }
            else if (completionByStats != null)
            {
                var value = (int) user.Stats.GetValue(completionByStats.ByStats.StatsTypeId);
                // Clamps the stat to the requirement. Example: stat 12 with 10 required gives 10,
                // so the title reads 10 of 10.
                value = value > completionByStats.ByStats.ValueRequired ? (int)completionByStats.ByStats.ValueRequired : value;

                progressValue = (float)(value / completionByStats.ByStats.ValueRequired);
                progressTitle = Localizer.Instance.Localize("forms-quests-progressFormat", value, completionByStats.ByStats.ValueRequired);
                _requiredAmount = (int)completionByStats.ByStats.ValueRequired;
                _doneAmount = value;
            }
            else if (quest.CategoryId == QuestCategoryId.Robbery)
            {
                if (completionByBattle != null)
                {
                    // Counts robberies only when no resource target is set; a resource or
                    // power-point target below overrides these values.
                    if (completionByBattle.ByBattle.InitialRobberyCount != null && completionByBattle.ByBattle.TargetResources == null)
                    {
                        var robberyCount = completionByBattle.ByBattle.RobberyCount; 
                        // Clamped to the initial count. Example: 4 robberies of 3 needed shows 3/3
                        // and a fill of 1.
                        robberyCount = robberyCount > completionByBattle.ByBattle.InitialRobberyCount ? (int)completionByBattle.ByBattle.InitialRobberyCount : robberyCount;

                        progressValue = robberyCount / (float)completionByBattle.ByBattle.InitialRobberyCount;
                        progressTitle = Localizer.Instance.Localize("forms-quests-progressFormat", robberyCount, completionByBattle.ByBattle.InitialRobberyCount);
                        _requiredAmount = completionByBattle.ByBattle.InitialRobberyCount;
                        _doneAmount = robberyCount;
                    }

                    if (completionByBattle.ByBattle.TargetResources != null)
                    {
                        var robbedResources = (int) completionByBattle.ByBattle.GotResources;
                        // Caps robbed resources at the target before dividing, the same way as the
                        // robbery count.
                        robbedResources = robbedResources > completionByBattle.ByBattle.TargetResources ? (int)completionByBattle.ByBattle.TargetResources : robbedResources;
                        
                        double? resourceProgressValue = robbedResources / completionByBattle.ByBattle.TargetResources;
                        progressValue = (float) resourceProgressValue;
                        progressTitle = Localizer.Instance.Localize("forms-quests-progressFormat", robbedResources, completionByBattle.ByBattle.TargetResources);
                        _requiredAmount = (int)completionByBattle.ByBattle.TargetResources;
                        _doneAmount = robbedResources;
                    }

                    if (completionByBattle.ByBattle.TargetPowerPoints != null)
                    {
                        _requiredAmount = (int) completionByBattle.ByBattle.TargetPowerPoints;
                        // Done is target minus points left, capped at the target. Example: target
                        // 500, 200 left gives 300 done and a fill of 0.6.
                        _doneAmount = Math.Min((int) (completionByBattle.ByBattle.TargetPowerPoints - completionByBattle.ByBattle.LeftPowerPoints), (int)completionByBattle.ByBattle.TargetPowerPoints);
                        progressValue = _doneAmount.Value/(float) _requiredAmount.Value;
                        progressTitle = Localizer.Instance.Localize("forms-quests-progressFormat", _doneAmount, _requiredAmount);
                    }
                }
                else if (completionByLocationRaid != null)
                {
                    if (completionByLocationRaid.RaidLocation.InitialLocationsCount != null)
                    {
                        _requiredAmount = completionByLocationRaid.RaidLocation.InitialLocationsCount;
                        // Example: 5 locations at start, 2 left gives 3 done and a fill of 0.6.
                        _doneAmount = completionByLocationRaid.RaidLocation.InitialLocationsCount - completionByLocationRaid.RaidLocation.LocationsLeft;
                        progressValue = _doneAmount.Value/(float) _requiredAmount.Value;
                        progressTitle = Localizer.Instance.Localize("forms-quests-progressFormat", _doneAmount, _requiredAmount);
                    }
                }
                
            }

            // True whenever a title was produced, so kinds that set no title, such as a robbery
            // quest with no matching completion, leave it false.
            IsEmptyProgress.Set(!string.IsNullOrEmpty(progressTitle));

			ProgressTitle.Set(progressTitle);

			// Value and time are only pushed while restarted, so ticks after that only refresh the
			// title.
			if (!_restarted) return;

			ProgressValue.Set(progressValue);
			ProgressTimeLeft.Set(!timeLeft.HasValue ? 0f : (float) timeLeft);

			// A null time from the building, troop or technology source keeps _restarted set, so
			// later refreshes keep writing value and time.
			if (timeLeft.HasValue)
				_restarted = false;
		}

        /// <summary>
        /// Computes boost cost, free or forced mode, affordability and button visibility from
        /// either the required troop order or the scene object.
        /// </summary>
        void SetBoostInfo(UserReadContext user, SceneObject sceneObject, QuestCompletion questCompletion)
        {
            var state = _questStateRef.Get(user);
            var cost = 0;

            // Cleared each call so a finished or missing troop order is not boosted later; if
            // GetRequiredOrder returns null, the method exits before any boost property is
            // written.
            _troopOrderTypeId = null;
            _requiredTroopOrderRef.Reset();

            if (_troopConstructionInProgress)
            {
                var troopsOrder = user.Troops.GetRequiredOrder(questCompletion);

                if (troopsOrder == null)
                    return;

                // Gold part of the instant price, truncated to int.
                cost = (int)user.Shop.GetInstantTroopsOrderPrice(troopsOrder).GoldMoney;
                _requiredTroopOrderRef = new UserRef<TroopsOrder>(user, troopsOrder);
                _troopOrderTypeId = troopsOrder.TypeId;
            }
            else if (sceneObject != null)
            {
                var boostPrice = user.Shop.GetInstantObjectBoostPrice(sceneObject);
                if (boostPrice != null)
                    cost = (int) boostPrice.GoldMoney;
            }

            FreeBoost.Set(cost == 0);
            // Depends on FreeBoost being set on the line above.
            ForceBoost.Set(!FreeBoost && !BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems));
            BoostText.Set(!FreeBoost ? Localizer.Instance.Localize("forms-techInfo-boost") : Localizer.Instance.Localize("forms-techInfo-freeBoost"));
            BoostCost.Set(cost);
            // Compares the user's raw gold with the cost; a free boost of 0 counts as affordable.
            IsEnoughRes.Set((user.Resources.Raw.GoldMoney >= cost));

            var troopsOrderLeftTime = new TimeSpan();

            if (!_requiredTroopOrderRef.IsNull)
                troopsOrderLeftTime = _requiredTroopOrderRef.Get(user).ConstructionInfo.LeftTime ?? new TimeSpan();

            // The amount check limits object boosts to single-unit goals; multi-unit building
            // goals never show the button.
            BoostButtonVisibility.Set(state.StateId != QuestStateId.Completed && ((sceneObject != null && sceneObject.ConstructionInfo.IsInProgress && (!_requiredAmount.HasValue || _requiredAmount == 1)) || (_troopConstructionInProgress && troopsOrderLeftTime.TotalSeconds > 0)));
        }

        /// <summary>
        /// Tutorial quest progress. Example: 4 of 10 finished gives 4/10 and a fill of 0.4; an
        /// unknown maximum leaves the fill at 0.
        /// </summary>
        void ShowFinalTutorialQuestProgress(UserReadContext user, QuestState questState)
        {
            if (questState.PrototypeId != FluentQuestId.FinishAllTutorial)
                return;

            var progressTitle = user.Quests.GetCompletedTutorialQuestsAmount();
            var maxCount = StaticData.Current.QuestData.TutotialQuestsCount;
            var progressText = string.Format("{0}/{1}", progressTitle, maxCount);
            var progressValue = !maxCount.HasValue ? 0 : (float)progressTitle / maxCount.Value;

            ProgressTitle.Set(progressText);
            IsEmptyProgress.Set(!string.IsNullOrEmpty(progressText));

            // Unlike UpdateProgress, this does not clear _restarted, so each call keeps writing
            // value, time and visibility.
            if (!_restarted)
                return;

            ProgressValue.Set(progressValue);
            ProgressTimeLeft.Set(0.0f);
            ProgressVisibility.Set(questState.StateId != QuestStateId.Completed);
        }

        /// <summary>
        /// Maps the object kind to a boost type, checking building first, then technology, then
        /// troops; any other kind throws.
        /// </summary>
        BoostTypeId GetBoostTypeId(SceneObject sceneObject)
        {
            if (sceneObject.IsBuilding)
                return BoostTypeId.InstantBuilding;

            if (sceneObject.IsTechnology)
                return BoostTypeId.InstantTechnology;

            if(sceneObject.IsTroops)
                return BoostTypeId.InstantTroopsQueue;

            throw new Exception("Uncommon BoostTypeId in QuestProgressContext");
        }

        #endregion

        #region commands

        public void OnBoostClick()
        {
            if (!AppModel.IsActive)
                return;

            BoostTypeId boostTypeId;

            // The read scope is disposed before any command runs; a missing required object ends
            // the click with nothing bought.
            using (var user = AppModel.ReadUser())
            {
                var requiredObject = _requiredUserRef.Get(user);

                if (requiredObject == null)
                    return;

                boostTypeId = GetBoostTypeId(requiredObject);
            }

            //free boost
            if (FreeBoost)
            {
                if (!_requiredUserRef.IsNull)
                {
                    BuyBoostCmd cmd = null;

                    // InstantTroopsQueue has no case here, so a troop object leaves cmd null and
                    // nothing is bought.
                    switch (boostTypeId)
                    {
                        case BoostTypeId.InstantBuilding:
                            cmd = new BuyBuildingBoostCmd(_requiredUserRef);
                            break;
                        case BoostTypeId.InstantTechnology:
                            cmd = new BuyTechnologyBoostCmd(_requiredUserRef);
                            break;
                    }

                    // On success the context is marked dirty so the next refresh shows the
                    // finished construction.
                    if (cmd != null)
                        cmd.IfOk(_ => MarkAsDirty()).Execute();
                }
                else if(!_requiredTroopOrderRef.IsNull)
                {
                    // After the troop boost succeeds, the previous form is reopened.
                    new BuyTroopsOrderBoostCmd(_requiredTroopOrderRef)
                        .IfOk(_ => AppViewModel.Forms.OpenPrevious())
                        .Execute();
                }

                return;
            }

            // The troop order is checked before the scene object, so a tracked troop order takes
            // the troop purchase path.
            if (!_requiredTroopOrderRef.IsNull && _troopOrderTypeId != null)
            {
                if (ForceBoost.Value)
                {
                    Resources price;

                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        price = user.Shop.GetInstantTroopsOrderPrice(_requiredTroopOrderRef.Get(user));
                    }

                    // CheckAndOpen gates the purchase on the price; when it returns false the
                    // click ends there.
                    bool canBuy = MiniBankHelper.CheckAndOpen(price);
                    if (!canBuy) return;

                    // The command's Execute is handed to the popup as the callback to run once the
                    // purchase is confirmed.
                    AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(price, new BuyTroopsOrderBoostCmd(_requiredTroopOrderRef).Execute));
                }
                else
                {
                    // Opens the boost form for the troop order, passing the troop type id stored
                    // by SetBoostInfo.
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_requiredTroopOrderRef, (long) _troopOrderTypeId));
                }
            }
            //normal boost
            else if (!_requiredUserRef.IsNull)
            {
                if (ForceBoost.Value)
                {
                    Resources price;

                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        price = user.Shop.GetInstantObjectBoostPrice(_requiredUserRef.Get(user));
                    }

                    bool canBuy = MiniBankHelper.CheckAndOpen(price);
                    if (!canBuy) return;

                    BuyBoostCmd cmd = null;

                    switch (boostTypeId)
                    {
                        case BoostTypeId.InstantBuilding:
                            cmd = new BuyBuildingBoostCmd(_requiredUserRef);
                            break;
                        case BoostTypeId.InstantTechnology:
                            cmd = new BuyTechnologyBoostCmd(_requiredUserRef);
                            break;
                    }

                    if (cmd != null)
                        AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, PurchaseConfirmationContext.State.MakePurchaseConfirmation(price, cmd.Execute));
                }
                else
                {
                    // Without forced mode the player picks a boost on the boost form for the
                    // object.
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_requiredUserRef));
                }
            }
        }

        #endregion
    }
}
