/*
 * View model for a black-market item that resets one kind of daily quest. Refresh sets the amount,
 * name, quest kind and localized description. Using the item goes through CheckUse into
 * TryUseItem, which checks the VIP or alliance requirement, the settings limit on resets and the
 * per-kind quest cap before it sends the activation command. BuyAndUseItem confirms the purchase,
 * locks daily-quest updating for the item's kind while buying, and then runs the same TryUseItem
 * checks. Each exit from TryUseItem ends in UnlockDailyUpdating, either right away or when the
 * activation command finishes.
 */
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.Questinfo;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Forms.BlackMarket.MiscItems
{
    public class BlackMarketResetDailyItemContext : BlackMarketItemBaseContext
    {
        /// <summary>
        /// Set only from outside, through SetIsLast.
        /// </summary>
        public readonly BoolProperty IsLast = new BoolProperty();
        public readonly IntProperty QuestKind = new IntProperty();
        public readonly StringProperty Description = new StringProperty();

        protected virtual void SetParameters(UserReadContext user)
        {
            Name.Set(BaseItem.Name);
            var questKind = BaseItem.ResetDaily.DailyQuestKind;
            // The enum is stored as an int so the view can bind to it.
            QuestKind.Set((int)questKind);
            Description.Set(GetDiscription(questKind));
        }

        protected override void Refresh(UserReadContext user)
        {
            SetAmount(Count);
            SetParameters(user);
        }

        public void SetIsLast(bool value)
        {
            IsLast.Set(value);
        }

        protected override void BuyItem()
        {
            OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id, false, 1).Execute());
        }

        protected override void UseItem()
        {
            CheckUse();
        }

        private void CheckUse()
        {
            // Without a BaseItem there is no quest kind to read, so the use is dropped without
            // showing any dialog.
            if (BaseItem == null)
                return;
            TryUseItem();
        }

        private void TryUseItem()
        {
            var kind = BaseItem.ResetDaily.DailyQuestKind;
            bool hasAlliance;
            int activateLimit;
            var vipLvl = 0;
            int questCount;
            // Copies the values it needs into locals and disposes the model read before any dialog
            // is shown or command is sent.
            using (var model = AppModel.ReadUser())
            {
                hasAlliance = model.Alliance.HasAlliance;
                activateLimit = model.BlackMarket.ResetDailyQuestCount;
                // Without an active VIP state, the level counts as 0 even if VipLevel holds a
                // value, so VIP-kind resets are rejected.
                vipLvl = model.Vip.ActiveState == null ? 0 : model.Vip.VipLevel;
                questCount = model.Quests.GetDailyQuestCountByKind(kind);
            }
            if (BaseItem.ResetDaily.DailyQuestKind == DailyQuestKind.Vip && vipLvl == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-resetDailyQuests-noActiveVipAlert"), DialogResult.Ok, true);
                QuestsHelper.UnlockDailyUpdating();
                return;
            }
            if (BaseItem.ResetDaily.DailyQuestKind == DailyQuestKind.Alliance && !hasAlliance)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-resetDailyQuests-noAllianceAlert"), DialogResult.Ok, true);
                QuestsHelper.UnlockDailyUpdating();
                return;
            }

            // Compares the number of resets already used with the limit from settings. For
            // example, with a limit of 3 and 3 resets used, the limit-exceeded alert is shown.
            if (activateLimit < AppModel.Settings.Features.BlackMarket.UsedBlackMarketItemResetDailyLimit)
            {
                // The cap depends on both the quest kind and the VIP level. If the cap is 5 and 5
                // quests of that kind already exist, the full alert is shown instead.
                var maxDailyQuestsByKindAndVip = QuestsHelper.GetMaxDailyQuestsByKindAndVip(kind, vipLvl);
                if (maxDailyQuestsByKindAndVip > questCount)
                {
                    new ActivateBlackMarketItemCmd(ItemId)
                        .BlockUi()
                        .IfStarting(cmd =>
                        {
                            // The optional callback runs when the command starts, before the
                            // server answers.
                            if (OnApplyCallback!=null)
                               OnApplyCallback();
                        })
                        .IfFinished(cmd => QuestsHelper.UnlockDailyUpdating())
                        .Execute();
                }
                else
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-dailyQuestsForm-fullDailyQuestAlert"), DialogResult.Ok, true);
                    QuestsHelper.UnlockDailyUpdating();
                }
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-dailyQuestsForm-limitExceededDailyQuestAlert"), DialogResult.Ok, true);
                QuestsHelper.UnlockDailyUpdating();
            }
        }

        protected override void BuyAndUseItem()
        {
            OpenBuyingConfirmationPopup(() =>
            {
                // Buys exactly one unit of this item.
                var cmd = new BuyBlackMarketItemCmd(BaseItem.Id, false, 1);
                cmd.IfStarting(
                    x =>
                    {
                        // Locks daily updating for this kind and closes the unlock popup once the
                        // purchase starts. On error the lock is released; on success TryUseItem
                        // releases it on every path.
                        QuestsHelper.LockDailyUpdating(BaseItem.ResetDaily.DailyQuestKind);
                        AppViewModel.Popups.CloseSync(PopupType.UnlockDailyQuestsPopup);
                    })
                    .IfError(x => QuestsHelper.UnlockDailyUpdating())
                    .IfOk(x => TryUseItem()).Execute();
            });
        }

        /// <summary>
        /// Any kind other than Daily, Alliance or Vip gives an empty description.
        /// </summary>
        private string GetDiscription(DailyQuestKind id)
        {
            string description = string.Empty;
            switch (id)
            {
                case DailyQuestKind.Daily:
                    description = Localizer.Instance.Localize("forms-dailyQuestsForm-descriptionDaily");
                    break;
                case DailyQuestKind.Alliance:
                    description = Localizer.Instance.Localize("forms-dailyQuestsForm-descriptionAlliance");
                    break;
                case DailyQuestKind.Vip:
                    description = Localizer.Instance.Localize("forms-dailyQuestsForm-descriptionVip");
                    break;

            }
            return description;
        }
    }
}
