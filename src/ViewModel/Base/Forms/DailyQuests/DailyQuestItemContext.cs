/*
 * Drives one daily quest list item through its New, InProgress, waiting and Completed display
 * states. Set copies the quest description, state reference, quest and close-quest helper from a
 * State object and hooks the owner's callbacks. Refresh reads the quest state on each change
 * event. While a quest is running, the normalized ticks update a countdown and switch to a waiting
 * state once the deadline passes. The start, reward and boost actions send commands, queue quests
 * in the shared close context, or open the boost form or a purchase confirmation.
 */
namespace Assets.ViewModel.Base.Forms.DailyQuests
{
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Quests;
    using Assets.Model.Base.Gameplay.Quests.Data;
    using Assets.Model.Base.Gameplay.Shop.Commands;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.Model.Base.Network.GameServer;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Misc;
    using Assets.ViewModel.Base.Common.Navigation;
    using Assets.ViewModel.Base.Controls.TrophyItems;
    using Assets.ViewModel.Base.Forms.Boost;
    using Assets.ViewModel.Base.Forms.Questinfo;
    using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
    using Assets.ViewModel.Base.Popups;
    using System;

    public class DailyQuestItemContext : RefreshableContext, ISettableContext<DailyQuestItemContext.State>
    {
        private UserRef<QuestState> _currentQuestStateRef;
        /// <summary>
        /// The quest whose Id is sent by OnStartQuest.
        /// </summary>
        private Quest _curreQuest;
        private DailyQuestKind _kind;
        /// <summary>
        /// Only filled by UpdateBoostInfo when the user has no time boost items;
        /// OnBoostQuestProgress reads it in that same case.
        /// </summary>
        private Resources _boostCost;
        /// <summary>
        /// Shared with the caller: OnGetReward queues this quest into it, and OnStartQuest flushes
        /// it before starting a new quest.
        /// </summary>
        private CloseQuestContext _closeQuestContext;

        public event Action<DailyQuestKind> OnQuestStarted;
        public event Action<DailyQuestKind> OnQuestCompleted;
        public event Action<DailyQuestKind> OnRewardCollected;

        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty Difficulty = new StringProperty();
        public readonly StringProperty ProgressFormatedTime = new StringProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly FloatProperty ProgressTimeLeft = new FloatProperty();
        public readonly StringProperty WaitingText = new StringProperty();

        public readonly IntProperty QuestType = new IntProperty();
        public readonly IntProperty DifficultyIndex = new IntProperty();

        public readonly Collection<TrophyItemMiniContext> Rewards = new Collection<TrophyItemMiniContext>();
        public readonly BoolProperty StartButtonEnabled = new BoolProperty();
        public readonly IntProperty StateIndex = new IntProperty();
        public readonly StringProperty BoostCost = new StringProperty();
        public readonly BoolProperty HasBoostItems = new BoolProperty();

        public void Set(State state)
        {
            SetParams(state.Description, state.StateRef, state.Quest, state.CloseQuestContext);
            SetStartButtonEnabled(state.StartButtonEnabled);

            // The handlers are added with +=, so each call to Set adds them to any that are
            // already attached.
            OnQuestStarted += state.OnQuestStarted;
            OnQuestCompleted += state.OnQuestCompleted;
            OnRewardCollected += state.OnRewardCollected;
        }

        public class State
        {
            public DailyQuestDescription Description;
            public UserRef<QuestState> StateRef;
            public Quest Quest;
            public bool StartButtonEnabled { get; set; }
            public CloseQuestContext CloseQuestContext;

            public Action<DailyQuestKind> OnQuestStarted;
            public Action<DailyQuestKind> OnQuestCompleted;
            public Action<DailyQuestKind> OnRewardCollected;
        }

        private void SetParams(DailyQuestDescription description, UserRef<QuestState> stateRef, Quest quest, CloseQuestContext closeQuestContext)
        {
            _currentQuestStateRef = stateRef;
            _curreQuest = quest;
            _kind = description.Kind;
            _closeQuestContext = closeQuestContext;

            Title.Set(description.Name);
            // Both indexes are one less than the numeric enum or type id value.
            DifficultyIndex.Set((int)description.Rareness - 1);
            QuestType.Set(description.DailyQuestTypeId - 1);

            // A rareness outside these five cases leaves Difficulty at its previous text.
            switch (description.Rareness)
            {
                case DailyQuestRareness.Basic:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyBasic"));
                    break;
                case DailyQuestRareness.Common:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyCommon"));
                    break;
                case DailyQuestRareness.Rare:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyRare"));
                    break;
                case DailyQuestRareness.Epic:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyEpic"));
                    break;
                case DailyQuestRareness.Uncommon:
                    Difficulty.Set(Localizer.Instance.Localize("controls-dailyQuestListItem-difficultyUncommon"));
                    break;
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Refresh runs again when the quest state changes for this item's own quest state
            // object.
            Subscriber.Enable(user.Quests.QuestStateChanged, _currentQuestStateRef.Get(user));
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var currentQuestState = _currentQuestStateRef.Get(user);
            if (currentQuestState.TimeDeadline == null)
                return;

            // Remaining time is the deadline minus the normalized clock. For example, with a
            // deadline at 10:05 and the clock at 10:00, a five-minute countdown is shown.
            var time = currentQuestState.TimeDeadline.Value - user.Normalization.Time;
            if (time.TotalSeconds > 0)
                ProgressFormatedTime.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.Full));
            else
            {
                // Once the deadline is reached, the ticks are switched off and the item shows the
                // waiting text until a later Refresh sees the quest as Completed.
                Subscriber.DisableOnNormalized();
                StartWaitingState("controls-dailyQuestListItem-deforeQuestCompleted");
            }
        }

        protected override void Refresh(UserReadContext user)
        {
            var currentQuestState = _currentQuestStateRef.Get(user);

            switch (currentQuestState.StateId)
            {
                case QuestStateId.New:
                    StateIndex.Set((int)CurrentStateEnum.New);
                    break;

                case QuestStateId.InProgress:
                    StateIndex.Set((int)CurrentStateEnum.InProgress);
                    // An expired deadline goes straight to the waiting state, without turning on
                    // ticks or computing progress.
                    if (CheckProgressTimeExpired(user))
                    {
                        StartWaitingState("controls-dailyQuestListItem-deforeQuestCompleted");
                    }
                    else
                    {
                        // Ticks are turned on only for a running quest that has not expired;
                        // RefreshOnNormalized then keeps the countdown current.
                        Subscriber.EnableOnNormalized(user);
                        RefreshProgress(user);
                        UpdateBoostInfo(user, currentQuestState);
                    }
                    break;

                case QuestStateId.Completed:
                    StateIndex.Set((int)CurrentStateEnum.Completed);
                    // Raised on every Refresh that finds the quest Completed, not just the first
                    // one.
                    if (OnQuestCompleted != null)
                        OnQuestCompleted.Invoke(_kind);
                    StopWaitingState();
                    break;
            }

            // Reads the duration from the first completion entry, so Completions must hold at
            // least one item for every state.
            Time.Set(FormatHelper.GetDateTimeString(TimeSpan.FromMinutes(currentQuestState.Completions[0].Daily.DurationMinutes), DateFormatModes.Full));

            var rewards = TrophiesHelper.GetTrophyItemContexts(user, currentQuestState.Bonuses);
            CollectionUtils.Set(Rewards, user, rewards);
        }

        private void RefreshProgress(UserReadContext user)
        {
            var currentQuestState = _currentQuestStateRef.Get(user);
            if (currentQuestState.StateId != QuestStateId.InProgress || currentQuestState.TimeDeadline == null || currentQuestState.TimeStarted == null)
                return;

            var timeFinish = currentQuestState.TimeDeadline.Value - user.Normalization.Time;
            var timeStart = currentQuestState.TimeStarted.Value - user.Normalization.Time;
            var totalTime = (currentQuestState.TimeDeadline.Value - currentQuestState.TimeStarted.Value).TotalSeconds;
            // Elapsed time is the absolute gap between the start time and now. For example, with a
            // start at 10:00, a deadline at 10:10 and the clock at 10:04: elapsed is 240 s, total
            // is 600 s, progress is 0.4 and 360 s are left.
            var progressSeconds = Math.Abs(timeStart.TotalSeconds);
            // If the start and the deadline are equal, totalTime is zero and the double division
            // gives infinity or NaN instead of throwing.
            var progressPercentage = progressSeconds/totalTime;

            ProgressValue.Set((float)progressPercentage);
            ProgressTimeLeft.Set((float)timeFinish.TotalSeconds);
        }

        private bool CheckProgressTimeExpired(UserReadContext user)
        {
            var currentQuestState = _currentQuestStateRef.Get(user);
            // A missing deadline counts as not expired. Zero seconds left counts as expired, which
            // matches the > 0 test in RefreshOnNormalized.
            return currentQuestState.TimeDeadline != null && (currentQuestState.TimeDeadline.Value - user.Normalization.Time).TotalSeconds <= 0;
        }

        public void SetStartButtonEnabled(bool enabled)
        {
            StartButtonEnabled.Set(enabled);
        }

        private void StartWaitingState(string textLocalizationKey)
        {
            // The waiting state reuses StateIndex, so the view shows BeforeComplete instead of the
            // InProgress layout.
            StateIndex.Set((int)CurrentStateEnum.BeforeComplete);
            WaitingText.SetLocalizedValue(textLocalizationKey);
        }

        private void StopWaitingState()
        {
            StateIndex.Set((int)CurrentStateEnum.Completed);
        }

        private void UpdateBoostInfo(UserReadContext user, QuestState currentQuestState)
        {
            var hasTimeBoostItems = BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems);
            // When the user owns boost items, _boostCost and BoostCost keep whatever values they
            // had before.
            if (hasTimeBoostItems)
                HasBoostItems.Set(true);
            else
            {
                _boostCost = user.Shop.GetInstantObjectPrice(BoostTypeId.DailyQuest, currentQuestState.QuestId);
                // Only the gold part of the instant-finish price is shown.
                BoostCost.Set((int)_boostCost.GoldMoney);
                HasBoostItems.Set(false);
            }
        }

        public void OnGetReward()
        {
            // The quest is only queued here; it is sent when OnStartQuest flushes the close
            // context.
            _closeQuestContext.AddQuest(_currentQuestStateRef);
            if (OnRewardCollected != null)
                OnRewardCollected.Invoke(_kind);
        }

        public void OnStartQuest()
        {
            // Flushing first makes sure any rewards queued by OnGetReward are handled before the
            // new quest is started.
            _closeQuestContext.Flush();
            var cmd = new StartQuestCmd(_curreQuest.Id);
            // The UI is blocked while the command runs. On start, the owner is told and the item
            // is marked dirty so it refreshes into the new state.
            cmd.BlockUi().IfStarting(x =>
            {
                if (OnQuestStarted != null)
                    OnQuestStarted.Invoke(_kind);
                MarkAsDirty();
            });
            cmd.Execute();
        }

        public void OnBoostQuestProgress()
        {
            // Owners of boost items choose one in the boost form. Everyone else buys an instant
            // finish for the price stored by UpdateBoostInfo.
            if (HasBoostItems.Value)
            {
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State
                {
                    QuestStateRef = _currentQuestStateRef
                });
            }
            else
            {
                var canShowBuyConfirmationAndBalanceIsEnough = MiniBankHelper.CheckAndOpen(_boostCost);
                // Stops when the helper reports false, as its name says: it cannot show the
                // confirmation or the balance is too low.
                if (!canShowBuyConfirmationAndBalanceIsEnough)
                    return;

                var buyCmd = new BuyDailyBoostCmd(_currentQuestStateRef);

                // create a handler for Buy Confirmation
                Action onBuyConfirm = buyCmd.Execute;
                var state = PurchaseConfirmationContext.State
                    .MakePurchaseConfirmation(_boostCost, onBuyConfirm);

                // The buy command runs only if the user confirms in the popup.
                AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup, state);
            }
        }
        /// <summary>
        /// StateIndex stores these as ints, so the declaration order sets the values the view uses:
        /// New 0, InProgress 1, BeforeComplete 2, Completed 3.
        /// </summary>
        public enum CurrentStateEnum
        {
            New,
            InProgress,
            BeforeComplete,
            Completed
        }
    }
}
