/*
 * Turns the user's quest, daily-quest, alliance, effect, black-market and global-event state into
 * bindable properties for the main scene's quest panel, and opens the matching forms when its
 * buttons are clicked. Refresh recomputes the visibility flags and counters and stores UserRef
 * handles to the daily quest, first-deposit state and effect chosen for the countdowns.
 * RefreshOnNormalized only turns those stored handles and the global-event data into timer
 * strings. So Refresh must have run first, or the timers have nothing to read. A countdown of one
 * second or less is shown as an empty string.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.DailyQuests;
using Assets.ViewModel.Base.Forms.MyItems;
using Assets.ViewModel.Base.Forms.Quests;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Forms.Tournaments;
using System;
using System.Linq;

namespace Assets.ViewModel.Base.Controls.MainScene
{
    /// <summary>
    /// Each countdown reads one of the three UserRef handles below, which Refresh fills through its
    /// helper methods.
    /// </summary>
    public class MainSceneQuestsContext : RefreshableContext
    {
        private UserRef<QuestState> _currentQuestState;
        private UserRef<QuestState> _aggressivePackState;
        private UserRef<Model.Base.Gameplay.Effects.EffectItem> _currentEffect;

        /// <summary>
        /// Minimum experience level for the Braredex ID quest button; a user exactly at this level
        /// qualifies.
        /// </summary>
        private const int RequiredLevel = 20;

        public readonly IntProperty DailyQuests = new IntProperty();
        public readonly IntProperty AggressivePackIconIndex = new IntProperty();
        public readonly IntProperty AggressivePackCount = new IntProperty();
        public readonly StringProperty CompletedQuestsAmount = new StringProperty();
        public readonly StringProperty RecommendedQuestTitle = new StringProperty();
        public readonly StringProperty CurrentDailyQuestDuration = new StringProperty();
        public readonly StringProperty AggressivePackTimer = new StringProperty();
        public readonly StringProperty ActiveItemsTimer = new StringProperty();
        public readonly StringProperty GlobalMissionDuration = new StringProperty();
        public readonly StringProperty TreasureBoxDuration = new StringProperty();
        public readonly BoolProperty CompletedDailyQuests = new BoolProperty();
        public readonly BoolProperty ShowDailyQuests = new BoolProperty();
        public readonly BoolProperty ShowJoinAllianceButton = new BoolProperty();
        public readonly BoolProperty ShowAggressivePack = new BoolProperty();
        public readonly BoolProperty ShowBraredexIDQuest = new BoolProperty();
        public readonly BoolProperty ShowFBQuest = new BoolProperty();
        public readonly BoolProperty ShowEnterWebVersionQuest = new BoolProperty();
        public readonly BoolProperty ShowTreasureBox = new BoolProperty();
        public readonly BoolProperty ShowGlobalEventButton = new BoolProperty();

        public readonly BoolProperty ShowMyItemsButton = new BoolProperty();

        public readonly IntProperty MyItemsCount = new IntProperty();
        public readonly IntProperty MyItemsIconId = new IntProperty();

        public readonly IntProperty QuestBackgroundType = new IntProperty();

        public readonly VariableContext<GlobalEventSelectorItemContext> GlobalEventButton = new VariableContext<GlobalEventSelectorItemContext>(null);


        /// <summary>
        /// Registers with Subscriber the user events this context depends on: black-market items,
        /// daily quests, quest states, alliance and alliance missions, effects and Bluelight state.
        /// It also calls EnableOnNormalized, which the RefreshOnNormalized override answers.
        /// </summary>
        protected override void Subscribe(Model.Base.Gameplay.UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(user.Quests.DailyQuestsChanged);
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
            Subscriber.Enable<Model.Base.Gameplay.Alliances.Data.AllianceMission>(user.Alliance.Missions.OnMissionChanged);
            Subscriber.Enable(user.Effect.OnEffectsChanged);
            Subscriber.Enable<Model.Base.Gameplay.Bluelight.Data.BluelightState>(user.Bluelight.OnChanged);
        }

        /// <summary>
        /// Only updates timer text and touches no visibility flags; it reads the handles stored by
        /// the last Refresh.
        /// </summary>
        protected override void RefreshOnNormalized(Model.Base.Gameplay.UserReadContext user)
        {
            SetDailyQuestDuration(user);
            SetGlobalMissionDuration(user);
            SetTreasureBoxDuration(user);
            SetAggressivePackDuration(user);
            SetActiveItemsTimer(user);
        }

        /// <summary>
        /// Picks the active effect that expires first and maps its type to an icon id, using 0 for
        /// types not listed. The chosen effect is kept in _currentEffect for ActiveItemsTimer.
        /// </summary>
        private void SetMyItemsIcon(Model.Base.Gameplay.UserReadContext user)
        {
            // A default DateTime has zero ticks, which marks that no effect has been taken yet, so
            // the first valid effect is always accepted.
            var lastTime = new DateTime();

            Model.Base.Gameplay.Effects.EffectItem lastEffect = null;

            foreach (var effect in user.Effect.GetAllEffects())
            {
                // Effects with no active state, or with an Until of zero ticks, can't be timed and
                // are skipped.
                if ((effect.ActiveState == null) || (effect.ActiveState.Until.Ticks <= 0))
                {
                    continue;
                }

                // Keeps only an effect ending strictly earlier than the current pick, so ties keep
                // the first one seen. For example, effects ending at 10:00, 08:00 and 09:00 give
                // 08:00.
                if ((lastTime.Ticks > 0) && (lastTime <= effect.ActiveState.Until))
                {
                    continue;
                }

                lastTime = effect.ActiveState.Until;
                lastEffect = effect;
            }

            _currentEffect = new UserRef<Model.Base.Gameplay.Effects.EffectItem>(user, lastEffect);

            var iconId = 0;
            if (lastEffect != null)
            {
                switch (lastEffect.TypeId)
                {
                    case Model.Base.Gameplay.Effects.EffectTypeId.UserAutoMoveTroopsBunker:
                        iconId = 3;
                        break;
                    case Model.Base.Gameplay.Effects.EffectTypeId.UserAttackPowerBonus:
                        iconId = 4;
                        break;
                    case Model.Base.Gameplay.Effects.EffectTypeId.UserDefensePowerBonus:
                        iconId = 5;
                        break;
                    case Model.Base.Gameplay.Effects.EffectTypeId.UraniumMiningBoost:
                    case Model.Base.Gameplay.Effects.EffectTypeId.TitaniteMiningBoost:
                    case Model.Base.Gameplay.Effects.EffectTypeId.MoneyMiningBoost:
                        iconId = 2;
                        break;
                    case Model.Base.Gameplay.Effects.EffectTypeId.MoneyConsumptionReduce:
                        iconId = 1;
                        break;
                }
            }

            MyItemsIconId.Set(iconId);
        }

        protected override void Refresh(Model.Base.Gameplay.UserReadContext user)
        {
            // Counts black-market items plus active effects; the button also needs fluent quest
            // 104 completed.
            MyItemsCount.Set(user.BlackMarket.GetAllItemsCount() + user.Effect.GetAllActiveEffects().Count());
            ShowMyItemsButton.Set(MyItemsCount > 0 && user.Quests.CompletedFluentQuests.Contains(104));

            // The icon and _currentEffect are only recomputed while the button is shown; otherwise
            // _currentEffect keeps whatever it last held.
            if (ShowMyItemsButton)
            {
                SetMyItemsIcon(user);
            }

            // Shown while fluent quest 121 is not completed and the user's level is at least the
            // alliance minimum member level.
            ShowJoinAllianceButton.Set(!user.Quests.CompletedFluentQuests.Contains(121) && !(user.Experience.Level < Model.Base.Gameplay.Static.StaticData.Current.AllianceData.MinimumMemberLevel));

            // Temporary battle quests are left out of the completed count, which also selects the
            // counter background type.
            var questsAmount = user.Quests.GetCompletedQuests().Count(q => !QuestsFilterHelper.CheckIsTemporaryBattleQuests(q));
            var questsCounterType = QuestsHelper.GetQuestCounterType(questsAmount);
            CompletedQuestsAmount.Set(QuestsHelper.GetQuestCounterText(questsAmount));
            QuestBackgroundType.Set((int) questsCounterType);

            var recommendedState = user.Quests.GetRecommendedQuest();
            var recommendedQuestTitle = string.Empty;
            // With no recommended quest the title becomes an empty string. The scene object's type
            // is passed to the title helper only when one is found.
            if(recommendedState!=null)
            {
                var recommendedSceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, recommendedState);
                var recommendedQuest = user.Quests[recommendedState.QuestId];
                recommendedQuestTitle = QuestsHelper.GetQuestTitle(recommendedQuest, recommendedState, (recommendedSceneObject != null) ? recommendedSceneObject.Type : null);
            }
            RecommendedQuestTitle.Set(recommendedQuestTitle);

            // Needs the state to exist and not be completed, with the level at least
            // RequiredLevel. The web-version quest also stays hidden once its state is skipped.
            ShowBraredexIDQuest.Set(user.Quests.BraredexIdState != null && user.Quests.BraredexIdState.StateId != QuestStateId.Completed && !(user.Experience.Level < RequiredLevel));
            ShowEnterWebVersionQuest.Set(user.Quests.EnterWebVersionState != null && user.Quests.EnterWebVersionState.StateId != QuestStateId.Completed && !QuestsHelper.IsQuestStateSkipped(user.Quests.EnterWebVersionState));

            // With the feature off, the aggressive-pack properties are not touched and keep their
            // previous values.
            if (AppModel.Settings.Features.AggressivePacks.Enabled)
            {
                SetAggressivePackParams(user);
            }
            SetDailyQuestsUI(user);
            SetGlobalEventsSelector(user);
            // The Facebook quest stays visible in every state except Completed.
            ShowFBQuest.Set(user.Quests.FacebookIdState != null && !(user.Quests.FacebookIdState.StateId == QuestStateId.Completed));
            ShowTreasureBox.Set(GlobalEventsHelper.CheckIfTreasureBoxCanBeShown(user));
        }

        /// <summary>
        /// Overload with no user, passed as the callback to GetGlobalEventContextToShow. It opens a
        /// read context itself and disposes it after use.
        /// </summary>
        private void SetGlobalEventsSelector()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                SetGlobalEventsSelector(user);
            }
        }

        private void SetGlobalEventsSelector(Model.Base.Gameplay.UserReadContext user)
        {
            var globalEventContext = GlobalEventsHelper.GetGlobalEventContextToShow(user, SetGlobalEventsSelector);
            GlobalEventButton.SetValue(globalEventContext);
            // The button needs a context to show and the user's level at least
            // GlobalEventsRangeLevel.
            ShowGlobalEventButton.Set(globalEventContext != null && !(AppModel.Settings.Features.GlobalEventsRangeLevel > user.Experience.Level));
        }

        /// <summary>
        /// Picks the first-deposit state with the earliest deadline for the pack timer and sets the
        /// icon index. The index becomes 1 once any state's quest grants construction workers.
        /// </summary>
        private void SetAggressivePackParams(Model.Base.Gameplay.UserReadContext user)
        {
            var firstDepositStates = user.Quests.GetFirstDepositStates();
            var isAtLastStep = 0;
            QuestState latestState = null;

            // Null entries are skipped here but still counted in AggressivePackCount, which uses
            // the list's full Count.
            foreach (var depositState in firstDepositStates)
            {
                if (depositState == null)
                {
                    continue;
                }

                // Once a state whose quest grants construction workers is found, later states are
                // not looked up.
                if (isAtLastStep == 0)
                {
                    var quest = user.Quests[depositState.QuestId];
                    if (quest != null && quest.Bonuses.ConstructionWorkers > 0)
                    {
                        isAtLastStep = 1;
                    }
                }

                if (latestState == null)
                {
                    latestState = depositState;
                }
                else
                {
                    // Replaces the pick only when the new deadline is earlier: deadlines 12h, 5h,
                    // 8h leave the 5h state. A null deadline on either side never replaces, so a
                    // first pick without a deadline stays.
                    if ((latestState.FirstDepositDeadline != null) && (latestState.FirstDepositDeadline > depositState.FirstDepositDeadline))
                    {
                        latestState = depositState;
                    }
                }
            }

            _aggressivePackState = new UserRef<QuestState>(user, latestState);
            ShowAggressivePack.Set(!_aggressivePackState.IsNull);
            AggressivePackCount.Set(firstDepositStates.Count);

            // The icon index is only updated while a state exists, so it keeps its old value when
            // hidden.
            if (ShowAggressivePack.Value)
            {
                AggressivePackIconIndex.Set(isAtLastStep);
            }
        }

        private void SetDailyQuestsUI(Model.Base.Gameplay.UserReadContext user)
        {
            // Without daily quest data the panel is hidden and everything below, including
            // _currentQuestState, is left unchanged.
            ShowDailyQuests.Set(!(user.Quests.DailyQuestData == null));

            if (!ShowDailyQuests)
            {
                return;
            }

            var quests = user.Quests.GetDailyQuests().ToList();
            var dailyQuests = 0;
            var allianceQuests = 0;
            var vipQuests = 0;
            var hasAlliance = user.Alliance.HasAlliance;
            var hasCompletedDailyQuest = false;

            foreach (var quest in quests)
            {
                // Daily quest descriptions are keyed by prototype id minus
                // DailyQuestsMinPrototypeId. SingleOrDefault throws if two descriptions share that
                // id, and quests with no description are ignored.
                var dailyQuestDescription = Model.Base.Gameplay.Static.StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == (quest.PrototypeId - Model.Base.Gameplay.Static.StaticData.DailyQuestsMinPrototypeId));
                if (dailyQuestDescription == null)
                {
                    continue;
                }

                // Completed quests only set the completed flag. Only New quests go on to be
                // counted, and every other state is skipped.
                switch (quest.StateId)
                {
                    case QuestStateId.Completed:
                        if (!hasCompletedDailyQuest)
                        {
                            hasCompletedDailyQuest = true;
                        }

                        continue;
                    case QuestStateId.New:
                        break;
                    default:
                        continue;
                }

                // Daily quests always count, alliance quests only while the user has an alliance,
                // and VIP quests only while a VIP state is active.
                if (dailyQuestDescription.Kind == Model.Base.Gameplay.Quests.Data.DailyQuestKind.Daily)
                {
                    dailyQuests++;
                }

                if (dailyQuestDescription.Kind == Model.Base.Gameplay.Quests.Data.DailyQuestKind.Alliance && hasAlliance)
                {
                    allianceQuests++;
                }
                else if (dailyQuestDescription.Kind == Model.Base.Gameplay.Quests.Data.DailyQuestKind.Vip && user.Vip.ActiveState != null)
                {
                    vipQuests++;
                }
            }

            DailyQuests.Set(dailyQuests + allianceQuests + vipQuests);
            CompletedDailyQuests.Set(hasCompletedDailyQuest);

            // Among in-progress quests, the one with the earliest deadline drives the countdown.
            // Quests without a deadline are never chosen over the first one, and none in progress
            // stores an empty handle.
            var inProgressQuests = quests.Where(q => q.StateId == QuestStateId.InProgress).ToList();
            if (inProgressQuests.Count > 1)
            {
                var currentQuest = inProgressQuests[0];
                foreach (var q in inProgressQuests)
                {
                    if ((q.TimeDeadline != null) && (currentQuest.TimeDeadline != null) && (q.TimeDeadline.Value < currentQuest.TimeDeadline.Value))
                    {
                        currentQuest = q;
                    }
                }
                _currentQuestState = new UserRef<QuestState>(user, currentQuest);
            }
            else
            {
                _currentQuestState = new UserRef<QuestState>(user, inProgressQuests.FirstOrDefault());
            }
        }

        /// <summary>
        /// Returns an empty string for null or for one second or less. For example, exactly 1.0
        /// second gives an empty string, and 90 seconds is formatted with three values.
        /// </summary>
        private static string GetTime(TimeSpan? time)
        {
            return (time != null) && (time.Value.TotalSeconds > 1.0) ? FormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues, false, false, false, true) : string.Empty;
        }

        private void SetDailyQuestDuration(Model.Base.Gameplay.UserReadContext user)
        {
            // Once the daily quest quota is done, no countdown is shown at all.
            var isDailyQuestsAmountCompleted = user.Quests.CheckCompletedDailyQuestsAmount();

            if (isDailyQuestsAmountCompleted)
            {
                CurrentDailyQuestDuration.Set(string.Empty);
                return;
            }

            var dailyQuest = _currentQuestState.Get(user);
            if ((dailyQuest != null) && (dailyQuest.TimeDeadline != null))
            {
                var time = dailyQuest.TimeDeadline.Value - user.Normalization.Time;

                // When the current quest's deadline has passed, the text is cleared and the handle
                // reset, so later ticks fall through to the next-daily-batch countdown.
                if (time.TotalSeconds > 1.0)
                {
                    CurrentDailyQuestDuration.Set(GetTime(new TimeSpan?(time)));
                }
                else
                {
                    CurrentDailyQuestDuration.Set(string.Empty);
                    _currentQuestState.Reset();
                }
            }
            else if (user.Quests.DailyQuestData != null)
            {
                var ts = user.Quests.GetNextDailyQuestsTime() - user.Normalization.Time;
                CurrentDailyQuestDuration.Set(GetTime(new TimeSpan?(ts)));
            }
        }

        private void SetAggressivePackDuration(Model.Base.Gameplay.UserReadContext user)
        {
            var aggressivePackQuest = _aggressivePackState.Get(user);
            if ((aggressivePackQuest == null) || (aggressivePackQuest.FirstDepositDeadline == null))
            {
                return;
            }

            // A deadline already in the past marks the context dirty instead of updating the
            // timer, so the timer text keeps its previous value.
            if (aggressivePackQuest.FirstDepositDeadline.Value < user.Normalization.Time)
            {
                MarkAsDirty();
            }
            else
            {
                var time = aggressivePackQuest.FirstDepositDeadline.Value - user.Normalization.Time;
                AggressivePackTimer.Set(GetTime(new TimeSpan?(time)));
            }
        }

        private void SetGlobalMissionDuration(Model.Base.Gameplay.UserReadContext user)
        {
            if (user.GlobalEvents.GlobalMission == null)
            {
                return;
            }

            var stateId = user.GlobalEvents.GlobalMission.StateId;
            // A mission in progress or completed has no countdown here; other states show the time
            // from GetMissionTime. With no mission, nothing changes.
            if ((stateId == QuestStateId.InProgress) || (stateId == QuestStateId.Completed))
            {
                GlobalMissionDuration.Set(string.Empty);
            }
            else
            {
                GlobalMissionDuration.Set(GetTime(GlobalEventsHelper.GetMissionTime(user)));
            }
        }

        private void SetTreasureBoxDuration(Model.Base.Gameplay.UserReadContext user)
        {
            // The countdown updates only while a treasure or gift discount exists, and otherwise
            // keeps its last text.
            if ((user.GlobalEvents.Treasure != null) || (user.GlobalEvents.GiftDiscount != null))
            {
                TreasureBoxDuration.Set(GetTime(GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user)));
            }
        }

        private void SetActiveItemsTimer(Model.Base.Gameplay.UserReadContext user)
        {
            // Unlike the other timers, this one measures against AppModel.ServerTime.UtcNow rather
            // than the normalization time.
            var effect = !_currentEffect.IsNull ? _currentEffect.Get(user) : null;
            ActiveItemsTimer.Set((effect != null) && (effect.ActiveState != null) ? GetTime(new TimeSpan?(effect.ActiveState.Until - AppModel.ServerTime.UtcNow)) : string.Empty);
        }

        public void OnQuestsButtonClick()
        {
            AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State
            {
                RememberScrollPosition = false
            });
        }

        public void OnOpenDailyQuests()
        {
            AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State
            {
                Type = DailyQuestKind.Daily
            });
        }

        /// <summary>
        /// Opens My Items on the active-items category when any effect is active, and on misc items
        /// otherwise.
        /// </summary>
        public void OnOpenMyItems()
        {
            bool hasAnyActiveItem;
            using (var user = AppModel.ReadUser())
            {
                hasAnyActiveItem = user.Effect.GetAllActiveEffects().Any();
            }

            AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State((hasAnyActiveItem) ? Categories.ActiveItems : Categories.MiscItems));
        }

        public void OnJoinAlliAnceClick()
        {
            using (var user = AppModel.ReadUser())
            {
                // Does nothing when the user has no state for this prototype.
                var state = user.Quests.GetStateByPrototype(200121);
                if (state == null)
                {
                    return;
                }

                AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(UserRef.Make(user, state)));
            }
        }

        public void OnBraredexIDQuestClick()
        {
            using (var user = AppModel.ReadUser())
            {
                AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(UserRef.Make(user, user.Quests.BraredexIdState)));
            }
        }

        /// <summary>
        /// Ignored while the aggressive-packs feature is off. More than one first-deposit state
        /// opens the pack list; otherwise the single pack's items open with a back button.
        /// </summary>
        public void OnAggressivePackClick()
        {
            if (!AppModel.Settings.Features.AggressivePacks.Enabled)
            {
                return;
            }

            bool hasMultiple;
            using (var user = AppModel.ReadUser())
            {
                hasMultiple = user.Quests.GetFirstDepositStates().Count > 1;
            }

            if (hasMultiple)
            {
                AppViewModel.Forms.Open(FormType.AggressivePacksForm);
            }
            else
            {
                AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State
                {
                    ShowBackButton = true
                });
            }
        }

        public void OnTreasureBoxOpenHandler()
        {
            AppViewModel.Forms.Open(FormType.TreasureBoxForm);
        }

        public void OnFBQuestClick()
        {
            using (var user = AppModel.ReadUser())
            {
                AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(UserRef.Make(user, user.Quests.FacebookIdState)));
            }
        }

        public void OnEnterWebVersionQuestClick()
        {
            using (var user = AppModel.ReadUser())
            {
                AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(UserRef.Make(user, user.Quests.EnterWebVersionState)));
            }
        }
    }
}
