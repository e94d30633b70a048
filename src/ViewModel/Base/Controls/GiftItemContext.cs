/*
 * Shows one gift quest as a selector item. Set stores the quest state, its deadline and an expiry
 * callback, and Initialize then fills the name and icon from the user's quests.
 * RefreshOnNormalized counts down to the deadline. When the deadline has passed, or when there is
 * none, it stops the normalized updates and runs the callback. OnGetReward opens the reward popup
 * for the stored state.
 */
using System;

using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Forms.Tournaments;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls
{
    public class GiftItemContext : GlobalEventSelectorItemContext
    {
        public readonly StringProperty GiftIconName = new StringProperty();

        private DateTime? _expirationTime;

        private QuestState _state;

        private Action _expired;

        public QuestState State
        {
            get
            {
                return _state;
            }
        }

        public void Set(QuestState state, Action expired)
        {
            _state = state;
            _expired = expired;
            // Set has to run before the base class calls Initialize or Subscribe, because both
            // read _state.
            _expirationTime = this._state.TimeDeadline;
        }

        protected override void Initialize(UserReadContext user)
        {
            int questId = _state.QuestId;
            Quest quest = user.Quests[questId];
            // An unknown quest id leaves the name and icon unset.
            if (quest == null)
            {
                return;
            }

            Name.Set((string)quest.Name);
            GiftIconName.Set(quest.IconUrlMobile);
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
            // Refreshes are tied to state changes of this particular quest state as well as to
            // normalized ticks.
            Subscriber.Enable(user.Quests.QuestStateChanged, _state);
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            // Lifting the time to DateTime? makes the difference null when there is no deadline,
            // and a null difference falls to the expiry branch below.
            TimeSpan? timeSpan = this._expirationTime - (DateTime?)user.Normalization.Time;
            if (timeSpan.HasValue && timeSpan.Value.TotalSeconds >= 0.0)
            {
                Duration.Set(FormatHelper.GetDateTimeString(timeSpan.Value, DateFormatModes.ThreeValues, false, false, false, false));
            }
            else if (_expired != null)
            {
                Subscriber.DisableOnNormalized();
                _expired();
            }
        }

        public void OnGetReward()
        {
            AppViewModel.Popups.Open(PopupType.GiftRewardPopup, new GiftRewardPopupContext.State { Quest = _state });
        }
    }
}
