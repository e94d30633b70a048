/*
 * Builds the black-market list entry for one troop type. Set stores the scene object type and its
 * id before the base setup runs. Refresh then fills the name, runs the discount check, sets the
 * gold price, power text and icon, and, for strategy units only, a min/max stat range taken from
 * level 1 data. The level gate is kept in step with experience changes, and OnOpenCallback opens
 * the unit info form for the same type.
 */
using System;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Gems;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.UnitInfo;

namespace Assets.ViewModel.Base.Forms.BlackMarket.TroopItems
{
    public class BlackMarketTroopsItemContext : BlackMarketItemBaseContext
    {
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly StringProperty MinValue = new StringProperty();
        public readonly StringProperty MaxValue = new StringProperty();
        public readonly StringProperty Power = new StringProperty();
        public readonly BoolProperty IsStrategyUnit = new BoolProperty();
        public readonly IntProperty UnitType = new IntProperty();
        public readonly StringProperty RequiredLevel = new StringProperty();
        public readonly StringProperty TypeSprite = new StringProperty();
        public readonly StringProperty GoldMoneyCount = new StringProperty();
        public readonly IntProperty TroopCategoryId = new IntProperty();
        
        protected long PriceInGoldMoney;
        
        /// <summary>
        /// Starts below any player level so the first Refresh always differs and evaluates the
        /// level gate once.
        /// </summary>
        private int _tempLevel = int.MinValue;
        public readonly IntProperty TypeId = new IntProperty();
        public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

        public override void Set(Parameters value)
        {
            // Type has to be filled first, because TypeId is read from Type.Value on the next
            // line.
            Type.Set(value.Type);
            TypeId.Set(Type.Value.Id);
            
            base.Set(value);
        }

        /// <summary>
        /// Only experience changes are subscribed here; a level change among them re-evaluates the
        /// level gate in Refresh.
        /// </summary>
        protected override void Subscribe(UserReadContext user)
        {
            // Required for our level
            Subscriber.Enable(user.Experience.OnChanged);
        }
        
        protected override void Refresh(UserReadContext user)
        {
            Name.Set(TroopsHelper.GetTroopNameString(user, Type.Value));

            var price = user.Shop.GetBlackMarketPrice(TypeId);
            // Runs the discount check for the black-market discount type, keyed by this troop's
            // TypeId.
            CheckDiscountAndGetActualPrice(user, StaticDiscountTypeId.BlackMarket, price, TypeId);

            SetCommonUnitInfo(user, price);

            var tempLevel = user.Experience.Level;
            // The level gate is re-evaluated only when the player's level changes.
            if (_tempLevel != tempLevel)
            {
                _tempLevel = tempLevel;
                RefreshRequirmentsStatus(user);
            }
        }

        
        private void SetCommonUnitInfo(UserReadContext user, Model.Base.Gameplay.Common.Resources price)
        {
            // The gold part of the price is cast to long before it goes into the string property.
            PriceInGoldMoney = (long)price.GoldMoney;
            GoldMoneyCount.Set(PriceInGoldMoney);

            var kind = Type.Value.TroopsInfo.KindId;
            // A troop counts as a strategy unit only when SupportParameters is present; the same
            // test gates the range below and the required level.
            IsStrategyUnit.Set(Type.Value.TroopsInfo.SupportParameters != null);
            TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(Type.Value.Id));
            UnitType.Set((int)kind);


            // For a kind other than these three, Power and TypeSprite keep whatever value they had
            // before.
            switch (kind)
            {
                case TroopsKindId.Attacking:
                    Power.Set(TroopsHelper.GetAttackString(user, Type, TroopsOwnerType.Own, true));
                    TypeSprite.Set("attack_icon");
                    break;
                case TroopsKindId.Defensive:
                    Power.Set(TroopsHelper.GetDefenderString(user, Type, true));
                    TypeSprite.Set("defence_icon");
                    break;
                case TroopsKindId.Recon:
                    Power.Set(TroopsHelper.GetReconString(user, Type, null, TroopsOwnerType.Own));
                    TypeSprite.Set("spy_action_icon");
                    break;
            }


            // Regular troops stop here, so MinValue and MaxValue are only written for strategy
            // units.
            if (Type.Value.TroopsInfo.SupportParameters == null) return;

            var troopsInfo = Type.Value.TroopsInfo;
            // Every range below is built from level 1 battle parameters, not from the unit's
            // current level.
            var levelInfo = troopsInfo.GetLevelInfo(1);

            switch (kind)
            {
                case TroopsKindId.Attacking:
                    // Example: an attack power of 120.7 is truncated to 120, and with MaxAttack 50
                    // the range shows 120 to 170.
                    var incAtk = (int)user.Troops.GetAttackPower(Type);
                    MinValue.Set((long)incAtk);
                    MaxValue.Set((long)(troopsInfo.SupportParameters.MaxAttack + incAtk));
                    break;
                case TroopsKindId.Defensive:
                    var maxVal = troopsInfo.SupportParameters.MaxDefence;

                    var deftech =
                        (float)user.Troops.GetTechnologiesBonus(Type.Value.Id);

                    // Turns the percentage into a fraction, for example 15 becomes 0.15.
                    deftech = deftech == 0 ? 0f : deftech / 100;
                    
                    // Alliance achievement and VIP defence bonuses arrive as percentages and are
                    // summed as fractions that apply to all four groups.
                    var allianceDefence =
                        (double)user.Troops.GetAllianceAchievementDefenceBonus() / 100 +
                        (double)user.Vip.GetDeffenseBonus() / 100;
                    // Each gem bonus is looked up per troop group and is added only to that
                    // group's defence.
                    var quenchBonus =
                        (double)user.Gem.GetTroopsBonusDefence(Type.Value, TroopsGroupId.Infantry) / 100;
                    var kepplingBonus =
                        (double)user.Gem.GetTroopsBonusDefence(Type.Value, TroopsGroupId.Armoured) / 100;
                    var kilnBonus =
                        (double)user.Gem.GetTroopsBonusDefence(Type.Value, TroopsGroupId.Artillery) / 100;
                    var quarryBonus =
                        (double)user.Gem.GetTroopsBonusDefence(Type.Value, TroopsGroupId.Aerospace) / 100;

                    var baseInfantry = (double)levelInfo.BattleParameters.GetDefence(TroopsGroupId.Infantry);
                    var baseArmoured = (double)levelInfo.BattleParameters.GetDefence(TroopsGroupId.Armoured);
                    var baseArtillery = (double)levelInfo.BattleParameters.GetDefence(TroopsGroupId.Artillery);
                    var baseAerospace = (double)levelInfo.BattleParameters.GetDefence(TroopsGroupId.Aerospace);

                    // Each group value is base × (1 + tech + alliance + gem), rounded to 2
                    // decimals. Example: base 40 with 0.15 + 0.10 + 0.05 gives 40 + 0.30 × 40 =
                    // 52.
                    var infantrufgValue = Math.Round(
                        baseInfantry + (deftech + allianceDefence + quenchBonus) * baseInfantry, 2);

                    var armouredValue = Math.Round(
                        baseArmoured + (deftech + allianceDefence + kepplingBonus) * baseArmoured, 2);

                    var artilleryValue = Math.Round(
                        baseArtillery + (deftech + allianceDefence + kilnBonus) * baseArtillery, 2);

                    var aerospaceValue = Math.Round(
                        baseAerospace + (deftech + allianceDefence + quarryBonus) * baseAerospace, 2);

                    // The minimum is the weakest of the four group defences, and the maximum is
                    // the strongest plus MaxDefence. Both are truncated when cast to long.
                    var min =
                        new double[] {infantrufgValue, armouredValue, artilleryValue, aerospaceValue}.Min();
                    var max =
                        (new double[] {infantrufgValue, armouredValue, artilleryValue, aerospaceValue}.Max() +
                         maxVal);

                    MinValue.Set((long)min);
                    MaxValue.Set((long)max);
                    break;

                case TroopsKindId.Recon:
                    // Recon reads the Defense entry at index 3 of the level 1 parameters as its
                    // minimum and adds MaxIntelligence to get the maximum.
                    MinValue.Set((long)levelInfo.BattleParameters.Defense[3].Defense);
                    MaxValue.Set((long)(troopsInfo.SupportParameters.MaxIntelligence +
                                 levelInfo.BattleParameters.Defense[3].Defense));
                    break;
            }
        }

        private void RefreshRequirmentsStatus(UserReadContext user)
        {
            // Strategy units and regular troops have separate minimum user levels in the
            // black-market static data.
            var requiredLevel = Type.Value.TroopsInfo.SupportParameters != null
                ? StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel
                : StaticData.Current.BlackMarketData.TroopsMinimalUserLevel;

            IsAvailable.Set(user.Experience.Level >= requiredLevel);
            // The required-level text is only written while the item is locked; once it is
            // unlocked, the last text stays but goes unused.
            if (!IsAvailable)
                RequiredLevel.SetLocalizedValue("forms-blackMarket-troops-requiredLevel", requiredLevel);
        }

        /// <summary>
        /// Opens unit info for this type with the BlackMarket source and the Own owner type.
        /// </summary>
        public void OnOpenCallback()
        {
            AppViewModel.Forms.Open(FormType.UnitInfoForm,
                new UnitInfoContext.State(Type, UnitInfoContext.UnitSource.BlackMarket, null, TroopsOwnerType.Own));
        }
    }
}
