/*
 * Backs a strategy-troop entry in the Black Market. Set assigns the troop type and marks the
 * context dirty only when the type changes. Refresh updates the name; because Subscribe listens to
 * experience changes, it also rechecks the level requirement whenever the player's level moves.
 * OnOpenCallback opens the unit info form for this type, as a Black Market source with own troops.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.UnitInfo;

namespace Assets.ViewModel.Base.Forms.BlackMarket.TroopItems {

    public class BlackMarketStrategyTroopsItemContext : BlackMarketItemBaseContext {
        public readonly StringProperty MinAttack = new StringProperty();
        public readonly StringProperty MaxAttack = new StringProperty();
        public readonly StringProperty MinDefence = new StringProperty();
        public readonly StringProperty MaxDefence = new StringProperty();
        public readonly StringProperty MinReconDefence = new StringProperty();
        public readonly StringProperty MaxReconDefence = new StringProperty();

        public readonly StringProperty GoldMoneyCount = new StringProperty();
        public readonly BoolProperty IsAttackingUnit = new BoolProperty();
        public readonly BoolProperty IsDefensiveUnit = new BoolProperty();
        public readonly BoolProperty IsReconUnit = new BoolProperty();

        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly StringProperty RequiredLevel = new StringProperty();

        /// <summary>
        /// Starts below any player level so that the first Refresh always sees a change and
        /// computes the requirements.
        /// </summary>
        private int _tempLevel = int.MinValue;

        public readonly IntProperty TypeId = new IntProperty();
        public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

        /// <summary>
        /// Ignores null and unchanged types, so repeated calls trigger no refresh; returns this for
        /// chaining.
        /// </summary>
        public BlackMarketStrategyTroopsItemContext Set(SceneObjectType type) {
            if(Type.Value != type && type != null) {
                Type.Set(type);
                TypeId.Set(type.Id);
                MarkAsDirty();
            }
            return this;
        }

        /// <summary>
        /// Experience changes trigger Refresh, which is how level-ups reach the requirement check.
        /// </summary>
        protected override void Subscribe(UserReadContext user) {
            Subscriber.Enable(user.Experience.OnChanged);
        }

        protected override void Refresh(UserReadContext user) {
            Name.Set(TroopsHelper.GetTroopNameString(user, Type.Value));

            var level = user.Experience.Level;
            // Requirements are recomputed only when the player's level changes.
            if(_tempLevel != level) {
                _tempLevel = level;
                RefreshRequirmentsStatus(user);
            }
        }

        /// <summary>
        /// Compares the level with the static minimum. For example, a minimum of 10 and level 7 set
        /// IsAvailable to false and put 10 into the localized requirement text. RequiredLevel is
        /// written only when the troop is unavailable.
        /// </summary>
        private void RefreshRequirmentsStatus(UserReadContext user) {
            var requiredLevel = StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel;
            IsAvailable.Set(user.Experience.Level >= requiredLevel);
            if (!IsAvailable)
            {
                RequiredLevel.Set(Localizer.Instance.Localize("forms-blackMarket-troops-requiredLevel", requiredLevel));
            }
        }

        public void OnOpenCallback() {
            // Passes the Type property itself rather than its value, with no loss count.
            AppViewModel.Forms.Open(FormType.UnitInfoForm,
                new UnitInfoContext.State(Type,
                    UnitInfoContext.UnitSource.BlackMarket,
                    lossCount: null, troopOwnerType: TroopsOwnerType.Own));
        }

    }
}
