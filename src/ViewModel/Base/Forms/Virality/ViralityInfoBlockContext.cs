/*
 * Shows one invite-reward block tied to an achievement type: its texts, the friend count, the
 * reward and a claim button. Set must run before Refresh, because Refresh reads the achievement
 * type and type id that Set stores. Set also counts how many prizes of that type are available,
 * and the claim button text shows this count. A successful claim lowers the count and marks the
 * context dirty, so the reward is rebuilt.
 */
using Assets.Model.Base.Gameplay.Achievements;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls.TrophyItems;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using System.Linq;

namespace Assets.ViewModel.Base.Forms.Virality
{
    public class ViralityInfoBlockContext : RefreshableContext
    {
        public class ViralityInfoParamters
        {
            public string Title;
            public string PromoText;
            public string TargetText;
            public int Quantity;
            public AchievementTypeId TypeId;
        }

        private AchievementTypeId _typeId;
        private AchievementType _type;
        /// <summary>
        /// The level sent with ReadAchievementCmd when the player claims. It is updated only when
        /// the reward exists.
        /// </summary>
        private int _currentLevelForRead;

        public readonly BoolProperty CanGetReward = new BoolProperty();
        public readonly BoolProperty ShowReward = new BoolProperty();
        public readonly StringProperty PromoText = new StringProperty();
        public readonly StringProperty TargetText = new StringProperty();
        public readonly StringProperty BlockTitle = new StringProperty();
        public readonly StringProperty RewardButtonText = new StringProperty();
        public readonly IntProperty FriendsQuantity = new IntProperty();
        public readonly Collection<TrophyItemRegularContext> Reward = new Collection<TrophyItemRegularContext>();

        /// <summary>
        /// Taken at Set time and lowered by one after each successful claim, until the next Set
        /// recounts it.
        /// </summary>
        private int _availableAchievementPrizeQuantity;

        public ViralityInfoBlockContext()
        {
        }

        public void Set(UserReadContext user, ViralityInfoParamters paramters)
        {
            _typeId = paramters.TypeId;
            this.BlockTitle.Set(paramters.Title);
            this.PromoText.Set(paramters.PromoText);
            this.TargetText.Set(paramters.TargetText);
            this.FriendsQuantity.Set(paramters.Quantity);
            _type = StaticData.Current.AchievementData.GetAchievementType(paramters.TypeId);
            // A type id with no static achievement type fails right away, instead of failing later
            // in Refresh.
            if (_type == null)
            { throw new System.NullReferenceException("There is no AchievementType for AchievementTypeId <" + paramters.TypeId + "> in AchievementData"); }
            _availableAchievementPrizeQuantity = user.Stats.Achievements.Count(a => a.TypeId == _typeId && a.IsPrizeAvailable);            
        }

        protected override void Refresh(UserReadContext user)
        {
            // A null achievement means nothing can be claimed now, which disables the claim.
            var achievement = ViralityHelper.GetFirstAvailabelAchievement(user, _typeId);
            // A null reward hides the reward section.
            var rewards = ViralityHelper.GetAchievementReward(user, _type, 0);
            var showRewards = rewards != null;
            var canGetRewards = achievement != null;
            if (showRewards)
                _currentLevelForRead = !canGetRewards ? 1 : achievement.Level;            
            CollectionUtils.Set(Reward, user, rewards);
            this.ShowReward.Set(showRewards);
            this.CanGetReward.Set(canGetRewards);
            SetRewardButtonText();
        }

        private void SetRewardButtonText()
        {
            var text = Localizer.Instance.Localize("forms-questInfo-claimReward");
            // The count appears only when more than one prize waits. With 3, the text becomes the
            // claim label followed by " (3)", and with 0 or 1 the label stays plain.
            if (_availableAchievementPrizeQuantity > 1)
                text += string.Format(" ({0})", _availableAchievementPrizeQuantity);
            RewardButtonText.Set(text);
        }

        public void OnGetRewardClick()
        {
            // The UI is blocked when the command starts and unblocked in IfFinished, so it is
            // released whether the claim succeeds or fails.
            new ReadAchievementCmd(_typeId, _currentLevelForRead)
                .IfStarting(cmd=>AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfOk(cmd =>
                          {
                              _availableAchievementPrizeQuantity--;
                              MarkAsDirty();
                          })
                .IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();
        }
    }
}
