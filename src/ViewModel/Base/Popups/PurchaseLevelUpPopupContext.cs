/*
 * Builds the view data for a popup that sells the experience still missing for the next level.
 * Refresh closes the popup when purchasing is not available. Otherwise it works out progress
 * inside the current level from the cumulative totals in PointsForLevel, caps the buyable amount
 * by a black market setting and keeps the gold price. OnClick passes that price to a confirmation
 * popup, whose callback runs the purchase.
 */
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.LoyalityProgram;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using Resources = Assets.Model.Base.Gameplay.Common.Resources;

namespace Assets.ViewModel.Base.Popups
{
    public class PurchaseLevelUpPopupContext : PopupContextRefreshable
    {
        public readonly LongProperty ResourceCount = new LongProperty();
        public readonly IntProperty ExperienceLimit = new IntProperty();
        public readonly LongProperty RequiredExperience = new LongProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty TargetLevel = new IntProperty();
        public readonly StringProperty Experience = new StringProperty();
        public readonly BoolProperty LimitIsReached = new BoolProperty();
        public readonly FloatProperty LevelProgress = new FloatProperty();
        public readonly FloatProperty LimitProgress = new FloatProperty();

        private Resources _resources = new Resources();

        /// <summary>
        /// Refresh runs again whenever the user's experience changes.
        /// </summary>
        protected override void Subscribe(UserReadContext user = null)
        {
            Subscriber.Enable(user.Experience.OnChanged);
        }

        protected override void Refresh(UserReadContext user = null)
        {
            if (!IsExperiencePurchasingAvailable(user))
            {
                ClosePopup();
                return;
            }
            var totalPoints = user.Experience.Experience;
            var experiencePointLimits = StaticData.Current.UserLevelData.PointsForLevel;
            var level = user.Experience.Level;
            // The entry at the current level is the total that completes it, and the previous
            // entry is the total where it began; level 0 starts at zero. Example: totals 100, 250,
            // level 1 and 180 points give 80 of 150, with 70 still required.
            var maxLevelPoints = experiencePointLimits[level];
            var minLevelPoints = level <= 0 ? 0 : experiencePointLimits[level - 1];
            var levelPoints = totalPoints - minLevelPoints;
            var levelMaxPoints = maxLevelPoints - minLevelPoints;
            var requiredPoints = levelMaxPoints - levelPoints;
            var limit = AppModel.Settings.Features.BlackMarket.SaleableExperienceMaxCount;
            // With 70 required and a limit of 50, limitCurrent is 50.
            var limitCurrent = Mathf.Min(limit, requiredPoints);
            Level.Set(level);
            TargetLevel.Set(level + 1);
            Experience.Set(string.Format("{0}/{1}", levelPoints, levelMaxPoints));
            LevelProgress.Set(levelPoints / (float)levelMaxPoints);
            RequiredExperience.Set(requiredPoints);
            ExperienceLimit.Set(limit);
            LimitIsReached.Set(RequiredExperience > limit);
            LimitProgress.Set((levelPoints + limitCurrent) / levelMaxPoints);
            // Kept for OnClick; before the first Refresh it is an empty Resources.
            _resources = user.Shop.GetExperiencePrice();
            ResourceCount.Set((long)_resources.GoldMoney);
        }

        public void OnClick()
        {
            // BuyExperienceCmd runs only if the user confirms in the next popup.
            Close(false);
            AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                PurchaseConfirmationContext.State.MakePurchaseConfirmation(_resources, () =>
                {
                    new BuyExperienceCmd().Execute();
                }));
        }

        public static bool IsExperiencePurchasingAvailable(UserReadContext user)
        {
            // A SaleableExperienceMaxLevel of 0 means no level cap; the length check keeps
            // Refresh's index into PointsForLevel in range.
            var maxLevel = AppModel.Settings.Features.BlackMarket.SaleableExperienceMaxLevel;
            return AppModel.Settings.Features.BlackMarket.SaleableExperienceEnabled &&
                   (maxLevel == 0 || user.Experience.Level < maxLevel) &&
                   user.Experience.Level < StaticData.Current.UserLevelData.PointsForLevel.Length;
        }
    }
}
