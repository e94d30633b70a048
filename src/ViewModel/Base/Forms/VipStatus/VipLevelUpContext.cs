/*
 * Fills the popup shown for a new VIP level. Its state is the static VipLevelInfo of that level.
 * Set writes the level number, the localized headline built from the level's point threshold and
 * number, and a flag for quest autocompletion. It then builds the bonus rows. InitLevelBonuses
 * adds a VipStatusBonusItemContext row only for each bonus the level grants, in a fixed order, and
 * always ends with the chat row. The IconIndex chosen for each row also decides how
 * VipStatusBonusItemContext formats the counter: 9 to 11 as "+N", 12 and 13 with the counter
 * hidden, and the rest as "N%".
 */
namespace Assets.ViewModel.Base.Forms.VipStatus
{
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay.Static.Data;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Navigation;

    public class VipLevelUpContext : PopupContext<VipLevelInfo>
    {
        public readonly StringProperty Text = new StringProperty();
        public readonly IntProperty Level = new IntProperty(-1);
        public readonly StringProperty LevelText = new StringProperty();
        public readonly Collection<VipStatusBonusItemContext> Bonuses = new Collection<VipStatusBonusItemContext>();
        public readonly BoolProperty HasDailyQuestsAutoCompletion = new BoolProperty();

        protected override void Set()
        {
            // CurrentState holds the level being announced, not the user's current level.
            this.Level.Set(this.CurrentState.Level);
            this.LevelText.Set(Localizer.Instance.Localize("forms-common-level",this.CurrentState.Level));
            this.Text.Set(
                Localizer.Instance.Localize(
                    "popup-vipLevelUp-text", this.CurrentState.PointsToGet, this.CurrentState.Level));

            this.InitLevelBonuses(this.CurrentState);

            // True when either daily or alliance quest autocompletion is enabled for this level.
            this.HasDailyQuestsAutoCompletion.Set(this.CurrentState.DailyQuestAutoCompletionEnabled ||
                this.CurrentState.AllianceQuestAutoCompletionEnabled);
        }

        /// <summary>
        /// Each numeric bonus gets a row only when it is greater than zero, so a level with no
        /// attribute bonuses shows only the autocomplete and chat rows. The list is built fully and
        /// then handed to Bonuses in one Set call.
        /// </summary>
        private void InitLevelBonuses(VipLevelInfo levelInfo)
        {
            var paramsList = new System.Collections.Generic.List<VipStatusBonusItemContext.Params>();

            // Percentage bonuses are converted with an (int) cast because BonusCounter is an int.
            // They are shown as "N%", for example 20 becomes "20%".
            if (levelInfo.CapacityBonus > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 4,
                    BonusCounter = (int)levelInfo.CapacityBonus,
                    Explanation = "forms_formVipBonusItemControl_capacity"
                });
            }

            // The caravan value is assigned without a cast. Icon 8 falls to the default
            // formatting, so it is also shown with a percent sign.
            if (levelInfo.CaravanCapacityBonus > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 8,
                    BonusCounter = levelInfo.CaravanCapacityBonus,
                    Explanation = "forms_formVipBonusItemControl_caravan"
                });
            }

            if (levelInfo.TitaniteProductionAcceleration > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 0,
                    BonusCounter = (int)levelInfo.TitaniteProductionAcceleration,
                    Explanation = "forms_formVipBonusItemControl_titanium"
                });
            }

            if (levelInfo.UraniumProductionAcceleration > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 1,
                    BonusCounter = (int)levelInfo.UraniumProductionAcceleration,
                    Explanation = "forms_formVipBonusItemControl_uranium"
                });
            }

            if (levelInfo.CreditsProductionAcceleration > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 2,
                    BonusCounter = (int)levelInfo.CreditsProductionAcceleration,
                    Explanation = "forms_formVipBonusItemControl_credits"
                });
            }

            if (levelInfo.AttackBonus > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 6,
                    BonusCounter = (int)levelInfo.AttackBonus,
                    Explanation = "forms_formVipBonusItemControl_attack"
                });
            }

            if (levelInfo.DefenseBonus > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 7,
                    BonusCounter = (int)levelInfo.DefenseBonus,
                    Explanation = "forms_formVipBonusItemControl_defence"
                });
            }

            if (levelInfo.SpeedBonus > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 3,
                    BonusCounter = (int)levelInfo.SpeedBonus,
                    Explanation = "forms_formVipBonusItemControl_speed"
                });
            }

            if (levelInfo.RaidSpeedBonus > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 5,
                    BonusCounter = (int)levelInfo.RaidSpeedBonus,
                    Explanation = "forms_formVipBonusItemControl_raidSpeed"
                });
            }

            // The three quest-count rows use icons 9, 10 and 11, which the item shows as "+N"
            // instead of a percentage. For example, 2 becomes "+2".
            if (levelInfo.DailyQuestCountBonus > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 9,
                    BonusCounter = levelInfo.DailyQuestCountBonus,
                    Explanation = "forms_formVipBonusItemControl_dailyDailyQuestCount"
                });
            }

            if (levelInfo.AllianceQuestCountBonus > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 10,
                    BonusCounter = levelInfo.AllianceQuestCountBonus,
                    Explanation = "forms_formVipBonusItemControl_dailyAllianceQuestCount"
                });
            }

            if (levelInfo.VipQuestCountBonus > 0)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 11,
                    BonusCounter = levelInfo.VipQuestCountBonus,
                    Explanation = "forms_formVipBonusItemControl_dailyVipQuestCount"
                });
            }

            // Adds at most one autocomplete row. Daily alone uses the plain text key, and daily
            // together with alliance uses the "_ally" key. Alliance autocompletion without daily
            // adds no row.
            if (levelInfo.DailyQuestAutoCompletionEnabled && (!levelInfo.AllianceQuestAutoCompletionEnabled))
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 12,
                    BonusCounter = 0,
                    Explanation = "forms_formVipBonusItemControl_dailyVipQuestAutocomplete"
                });
            }
            else if (levelInfo.DailyQuestAutoCompletionEnabled && levelInfo.AllianceQuestAutoCompletionEnabled)
            {
                paramsList.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = 12,
                    BonusCounter = 0,
                    Explanation = "forms_formVipBonusItemControl_dailyVipQuestAutocomplete_ally"
                });
            }

            // The chat row is added for every level and comes last. Icon 13 makes the item hide
            // its counter, so the 0 is never shown.
            paramsList.Add(new VipStatusBonusItemContext.Params
            {
                IconIndex = 13,
                BonusCounter = 0,
                Explanation = "forms_formVipBonusItemControl_chat"
            });

            this.Bonuses.Set(paramsList);
        }

        public void ExplanationVipStatusCurrentLevelClickHandler()
        {
            // The popup is closed before the explanation form opens, so the form is not left
            // underneath it.
            this.ClosePopup();
            AppViewModel.Forms.Open(
                FormType.VipStatusExplanationForm,
                new VipStatusExplanationContext.State { BonusesOpen = true });
        }
    }
}
