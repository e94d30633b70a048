/*
 * Backs a confirmation popup for either powdering (turning into dust) or upgrading one inventory
 * item, chosen by the State passed when the popup opens. Set copies the item id from that state.
 * Each Refresh reloads the item from the user's inventory and fills the bound properties:
 * localized texts, the dust amount and duration for the chosen action, rarity, effect type, kind,
 * and a bonus list built by GetBonuses. OnAction runs the matching command and closes the popup
 * once it starts, but an upgrade is first checked against the user's dust by CheckIfDustEnough.
 * OnClose closes without any action.
 */
namespace Assets.ViewModel.Nords.Popups
{
    using System.Collections.Generic;
    using Assets.Model.Base;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Model.Base.Gameplay.Inventory.Commands;
    using Assets.Model.Base.Gameplay.Inventory.Data;
    using Assets.Model.Base.Gameplay.Quests.Data;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.ViewModel.Base;
    using Assets.ViewModel.Base.Common.Contextes;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Misc;
    using Assets.ViewModel.Base.Popups;
    using Assets.ViewModel.Nords.Forms.UserInfo;

    internal class InventoryActionConfirmationPopupContext : PopupContextRefreshable<InventoryActionConfirmationPopupContext.State>
    {
        /// <summary>
        /// Id of the item shown. It is seeded from the state in Set and read by Refresh,
        /// CheckIfDustEnough and both commands in OnAction.
        /// </summary>
        private long _artifactId;
        public readonly Collection<InventoryItemBonusListItem> Bonuses = new Collection<InventoryItemBonusListItem>();
        /// <summary>
        /// True when the item's base attack bonus is positive. It also picks between the attack and
        /// defence effect titles.
        /// </summary>
        public readonly BoolProperty EffectType = new BoolProperty();
        public readonly BoolProperty IsPowdering = new BoolProperty();
        public readonly IntProperty RarenessIndex = new IntProperty();
        public readonly StringProperty ActionButtonText = new StringProperty();
        public readonly StringProperty TimeInfoText = new StringProperty();
        public readonly StringProperty ResultInfoText = new StringProperty();
        public readonly StringProperty UpgradeLevel = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty InventoryItem = new StringProperty();
        public readonly StringProperty FragmentsQuantity = new StringProperty();
        public readonly StringProperty PowderingTime = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Rareness = new StringProperty();
        public readonly StringProperty EffectTitle = new StringProperty();
        public readonly StringProperty Kind = new StringProperty();

        protected override void Set()
        {
            base.Set();
            // Kept in a field so Refresh and the commands use the id without going back to the
            // state.
            this._artifactId = this.CurrentState.ItemId;
        }

        protected override void Refresh(UserReadContext user)
        {
            var item = user.Inventory.GetInventoryItem(this._artifactId);
            // An item that is not in the inventory leaves every property as the previous refresh
            // set it.
            if (item == null)
            {
                return;
            }

            this._artifactId = item.Id;

            this.Bonuses.Set(this.GetBonuses(user, item));
            this.InventoryItem.Set(item.TypeId);
            this.Name.Set(item.Type.Name);
            this.ActionButtonText.Set(Localizer.Instance.Localize(
                                        this.CurrentState.IsPowdering ? "forms-formHero_inventoryControlDescription_dustIt" : "forms-formHero_inventoryControlDescription_upgrade"));
            this.TimeInfoText.Set(Localizer.Instance.Localize(
                                        this.CurrentState.IsPowdering ? "forms-formHero_inventoryControlDescription_timeToDust" : "forms-formHero_inventoryControlDescription_timeToUpgrade"));
            this.ResultInfoText.Set(Localizer.Instance.Localize(
                                        this.CurrentState.IsPowdering ? "forms-formHero_inventoryControlDescription_dustAfterSpraying" : "forms-formHero_inventoryControlDescription-cost"));
            this.Title.Set(Localizer.Instance.Localize(
                                        this.CurrentState.IsPowdering ? "forms-formHero_inventoryControlDescription_dustItTitle" : "forms-formHero_inventoryControlDescription_upgradeItTitle"));
            this.IsPowdering.Set(this.CurrentState.IsPowdering);
            // Upgrades show the target level, so an item at level 3 shows +4; powdering shows an
            // empty string.
            this.UpgradeLevel.Set(this.CurrentState.IsPowdering ? string.Empty : string.Format("+{0}", item.Level + 1));

            // Level info is read for Level + 1, except that level 0 also reads level 2: level 0
            // gives 2, level 1 gives 2, level 4 gives 5.
            var levelInfo = item.Type.InventoryItemInfo.GetLevelInfo(item.Level != 0 ? item.Level + 1 : 2);
            if (this.CurrentState.IsPowdering)
            {
                this.FragmentsQuantity.Set(levelInfo.PowderDustAmount);

                var state = user.Quests.GetStateByPrototype(200128);
                // The item's own destruction time is used only while a state for quest prototype
                // 200128 exists and is not completed. A missing state or a completed one gives a
                // fixed 10 seconds.
                var powderingBoostIsNotActive = state != null && state.StateId != QuestStateId.Completed;
                this.PowderingTime.Set(powderingBoostIsNotActive ? FormatHelper.GetDateTimeString(System.TimeSpan.FromSeconds(item.SaleableInfo.DestructionSeconds), DateFormatModes.Full) :
                                           FormatHelper.GetDateTimeString(System.TimeSpan.FromSeconds(10), DateFormatModes.Full));
            }
            else
            {
                // Upgrading reads saleable info two levels above the current one (level 3 reads
                // level 5), the same lookup CheckIfDustEnough uses for its price check.
                var nextLevelSaleableInfo = item.Type.SaleableInfo.GetLevelInfo(item.Level + 2);
                this.FragmentsQuantity.Set(nextLevelSaleableInfo.DustPrice);
                // The duration comes from the item's current ConstructionSeconds, not from the
                // next level's info.
                this.PowderingTime.Set(FormatHelper.GetDateTimeString(System.TimeSpan.FromSeconds(item.SaleableInfo.ConstructionSeconds), DateFormatModes.Full));
            }

            this.RarenessIndex.Set((int)item.Type.InventoryItemInfo.Rareness);
            this.EffectType.Set(item.InventoryItemInfo.BaseAttackBonus > 0);

            // Chooses the attack title when EffectType was just set true, and the defence title
            // otherwise.
            this.EffectTitle.Set(Localizer.Instance.Localize(this.EffectType ? "forms-troopsInfo-filterAttack" : "forms-unitInfo-troopsKindDefensice"));

            var kindString = Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_type");
            var groupString = string.Empty;
            // A group without a case leaves groupString empty, so Kind then holds only the label
            // and a trailing space.
            switch (item.Type.InventoryItemInfo.Group)
            {
                case InventoryItemGroup.Boots:
                    groupString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_boots");
                    break;
                case InventoryItemGroup.ChestArmor:
                    groupString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_chestArmor");
                    break;
                case InventoryItemGroup.Gloves:
                    groupString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_gloves");
                    break;
                case InventoryItemGroup.Helmet:
                    groupString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_hemlet");
                    break;
                case InventoryItemGroup.Ring:
                    groupString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_ring");
                    break;
                case InventoryItemGroup.Shield:
                    groupString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_shield");
                    break;
                case InventoryItemGroup.Sword:
                    groupString = Localizer.Instance.Localize("forms-formHero_inventoryItemGroup_sword");
                    break;
            }

            this.Kind.Set(string.Format("{0} {1}", kindString, groupString));

            // A rarity without a case leaves Rareness holding its previous text.
            switch (item.Type.InventoryItemInfo.Rareness)
            {
                case InventoryItemRareness.Common:
                    this.Rareness.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Common"));
                    break;
                case InventoryItemRareness.Uncommon:
                    this.Rareness.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Uncommon"));
                    break;
                case InventoryItemRareness.Rare:
                    this.Rareness.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Rare"));
                    break;
                case InventoryItemRareness.Epic:
                    this.Rareness.Set(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_Epic"));
                    break;
            }
        }

        /// <summary>
        /// Yields one bonus row for each power id of the item, plus a final row for power 0, which
        /// stands for the item's first base bonus. Each power row carries the bonus at max level,
        /// the current bonus and the expiry value read from item.Existence.
        /// </summary>
        private IEnumerable<InventoryItemBonusListItem.Params> GetBonuses(UserReadContext user, Assets.Model.Base.Gameplay.Common.SceneObjects.SceneObject item)
        {
            // The appended 0 adds the base-bonus row, so an item with two powers yields three
            // rows.
            var powers = new List<int>(item.InventoryItemInfo.Powers) { 0 };
            foreach (var power in powers)
            {
                PowerBonus old = null;
                PowerBonus @new = null;
                if (power != 0)
                {
                    var powerInfo = StaticData.Current.GetInventoryItemPowerInfo(power);
                    foreach (var pi in item.Existence)
                    {
                    	// Existence is searched for the power id. A power with no entry leaves old
                    	// null, so its row shows no difference and a previous value of 0.
                    	if (pi.Key == power)
                    	{
                    		old = powerInfo.GetPowerBonus(pi.Value, user.Artifacts);
                    		break;
                    	}
                    }
                    // The new bonus is always taken at the power's max level value, so the shown
                    // increase runs from the current value up to the maximum.
                    @new = powerInfo.GetPowerBonus(powerInfo.GetMaxLevelValue(), user.Artifacts);
                }

                // Counts one for a positive base armor bonus, one for a positive base attack
                // bonus, and every entry in powers including the appended 0. For example, attack
                // only with two powers gives 1 + 3 = 4, which is even.
                var countBonuses = (item.InventoryItemInfo.BaseArmorBonus > 0 ? 1 : 0) + (item.InventoryItemInfo.BaseAttackBonus > 0 ? 1 : 0) + powers.Count;
                var isOddBonuseCount = countBonuses % 2 == 1;

                var increasedStr = string.Empty;
                // Picks power info 70 for attack items and 71 otherwise, evaluated at the item's
                // Upgraded existence value. The result is only tested against null below.
                var boost = (item.InventoryItemInfo.BaseAttackBonus > 0 ? StaticData.Current.GetInventoryItemPowerInfo(70) : StaticData.Current.GetInventoryItemPowerInfo(71)).GetPowerBonus(item.Existence[(long)ExistenceProperty.Upgraded], user.Artifacts);
                if (@new != null)
                {
                    increasedStr = $"{@new.Value.ToStringForHero(true)}";

                    // For percent bonuses where boost is present, the text shows the max value
                    // plus the current one; a max of 20 and a current of 5 show the value 25.
                    if (@new.Type == PowerType.PercentBonus && boost != null)
                    {
                        var increasedVal = @new.Value + (old != null ? old.Value : 0);
                        increasedStr = $"{increasedVal.ToStringForHero(true)}";
                    }

                    if (old != null)
                    {
                        var difference = $"{(@new.Value - old.Value).ToStringPercentFormat()}";
                        // The bracketed difference is appended only when the max value exceeds the
                        // current one, so an item already at max shows no bracket.
                        if (@new.Value - old.Value > 0)
                        {
                            increasedStr += $" ({difference})";
                        }
                    }
                }

                // The base row (power 0) has no expiry and gets 0 instead of indexing Existence
                // with key 0.
                var expireIn = power != 0 ? item.Existence[power] : 0;
                var param = new InventoryItemBonusListItem.Params
                {
                    Bonus = power == 0 ? item.Type.InventoryItemInfo.GetFirstBonusInfo() : StaticData.Current.GetInventoryItemPowerInfo(power),
                    IncreasedValue = increasedStr,
                    PreviousValue = old != null ? old.Value : 0,
                    ExpireIn = expireIn,
                    IsOddItemsCount = isOddBonuseCount
                };

                yield return param;
            }
        }

        /// <summary>
        /// Compares the user's dust with the dust price two levels above the item's level, the same
        /// figure Refresh shows for an upgrade. It opens its own read context rather than using the
        /// one given to Refresh.
        /// </summary>
        private bool CheckIfDustEnough()
        {
            bool enough;
            using (var user = AppModel.ReadUser())
            {
                var artefact = user.Inventory.GetInventoryItem(this._artifactId);
                var dustAmount = user.Inventory.DustAmount;
                var saleableInfo = artefact.Type.SaleableInfo.GetLevelInfo(artefact.Level + 2);
                enough = dustAmount >= saleableInfo.DustPrice;
            }

            return enough;
        }

        public void OnClose()
        {
            this.Close(false);
        }

        public void OnAction()
        {
            if (this.CurrentState.IsPowdering)
            {
                var cmd = new PowderInventoryItemCmd(this._artifactId);
                // The popup closes when the command reports that it is starting, not after it
                // finishes.
                cmd.IfStarting(cmdObj => this.Close(false)).Execute();
            }
            else
            {
                // Only upgrades are gated on dust; powdering goes straight to its command.
                if (this.CheckIfDustEnough())
                {
                    var cmd = new UpgradeInventoryItemCmd(this._artifactId);
                    cmd.IfStarting(cmdObj => this.Close(false)).Execute();
                }
                else
                {
                    // Without enough dust, a message box is shown and this popup stays open.
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-formHero_inventoryControlDescription_canNotUpgrade"), DialogResult.Ok);
                }
            }
        }

        public class State
        {
            /// <summary>
            /// Id of the item to show, copied into _artifactId by Set.
            /// </summary>
            public long ItemId;
            /// <summary>
            /// Chooses the powdering or the upgrade texts, amounts and command.
            /// </summary>
            public bool IsPowdering;
        }
    }
}
