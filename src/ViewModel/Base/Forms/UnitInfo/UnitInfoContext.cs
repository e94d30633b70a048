/*
 * Drives the unit info form. From its State it fills the title, description, parameters and
 * required-objects children, then picks which buying panel, if any, is shown. Own troops get the
 * player's name for the unit, a tech level and a tech type, and their view mode comes from the
 * required-objects check. Foreign troops always use NonBuyUnits and get no tech data. SetViewMode
 * switches _currentContext between the default and black-market panels, disabling the old one
 * before enabling the new, and sets the three visibility flags.
 */
using System;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.TechInfo;

namespace Assets.ViewModel.Base.Forms.UnitInfo
{
    public class UnitInfoContext : FormContext<UnitInfoContext.State>
    {
        /// <summary>
        /// Where the form was opened from; it picks the panel only when the view mode is CanBuy.
        /// </summary>
        public enum UnitSource { Default, BlackMarket, Quest, NonBuyingSource }

        public class State
        {
            public UnitSource Source;
            public TroopsOwnerType OwnerType;
            public readonly SceneObjectType UnitType;
            public Int64 UnitsForResurrectionQuantity;

            public State(SceneObjectType sceneObj, UnitSource unitSource, Int64? lossCount, TroopsOwnerType troopOwnerType)
            {
                Source    = unitSource;
                UnitType  = sceneObj;
                OwnerType = troopOwnerType;
                // With no loss count given, UnitsForResurrectionQuantity stays 0.
                if(lossCount != null)
                    UnitsForResurrectionQuantity = lossCount.Value;
            }

            /// <summary>
            /// Leaves every field at its default, with UnitType null and Source set to Default.
            /// </summary>
            public State() {}
        }

        /// <summary>
        /// Starts as the level-1 construction seconds and, for own troops, is replaced by the value
        /// ParametersContext works out.
        /// </summary>
        private Int64 _unitTrainingTime;
        private UnitInfoFormMode _viewMode;
        /// <summary>
        /// The buying panel SetViewMode last picked; null after EnableChildren until the next
        /// SetViewMode.
        /// </summary>
        private IContext _currentContext;
        public enum UnitInfoFormMode
        {
            CanBuy,
            SomeMissing,
            DayPurchaseLimitReached,
            NonBuyUnits
        }

        public readonly BoolProperty ShowDefaultContext = new BoolProperty();
        public readonly BoolProperty ShowBlackmarketContext = new BoolProperty();
        public readonly BoolProperty ShowHospitalContext = new BoolProperty();
        public readonly ResourcesContext RequiredResources = new ResourcesContext();

        public readonly UnitDescriptionContext DescriptionContext = new UnitDescriptionContext();
        public readonly UnitParametersContext ParametersContext = new UnitParametersContext();
        public readonly UnitRequiredObjectsContext RequiredObjectsContext = new UnitRequiredObjectsContext();

        public readonly UnitInfoDefaultContext DefaultContext = new UnitInfoDefaultContext();
        public readonly UnitInfoBlackMarketContext BlackMarketContext = new UnitInfoBlackMarketContext();

        protected override void DisableChildren()
        {
            // Only the active buying panel is disabled here; the description, parameters and
            // required-objects children aren't touched.
            if(_currentContext != null)
                _currentContext.Disable();
        }

        protected override void EnableChildren()
        {
            // Clearing the reference means the next SetViewMode won't disable or re-enable a panel
            // picked before this enable.
            _currentContext = null;
        }

        protected override void Refresh(UserReadContext user)
        {
            var unit = CurrentState.UnitType;
            int? techLevel = null;
            SceneObjectType techType = null;
            if(CurrentState.OwnerType == TroopsOwnerType.Own)
            {
                TitleText.Set(TroopsHelper.GetTroopNameString(user, unit));

                techLevel = TroopsHelper.GetTroopTechLevel(user, unit);
                techType = TroopsHelper.GetTroopTechType(unit);
            }
            else
            {
                TitleText.SetLocalizedValue("forms-unitInfo-headerUnitText", unit.Name);
            }
            // A unit without SaleableInfo gets a training time of 0; any other unit takes the
            // ConstructionSeconds of level 1.
            _unitTrainingTime = unit.SaleableInfo != null ? unit.SaleableInfo.GetLevelInfo<SaleableLevelInfo>(1).ConstructionSeconds : 0;


            if(CurrentState.OwnerType == TroopsOwnerType.Own)
            {
                // RequiredObjectsContext.Set must run before Mode is read, and
                // ParametersContext.Set before UnitTrainingTime is read back.
                RequiredObjectsContext.Set(user, unit, CurrentState.Source);
                _viewMode = RequiredObjectsContext.Mode;
                ParametersContext.Set(user, unit, _unitTrainingTime, CurrentState.Source, CurrentState.OwnerType);
                _unitTrainingTime = ParametersContext.UnitTrainingTime;
                DescriptionContext.Set(user, unit, techLevel, techType);
            }
            else
            {
                // techLevel and techType are still null here, so the description hides the tech
                // button for non-robot units and OnOpenTechnology does nothing.
                _viewMode = UnitInfoFormMode.NonBuyUnits;
                ParametersContext.Set(user, CurrentState.UnitType, _unitTrainingTime, CurrentState.Source, TroopsOwnerType.Foreigh);
                DescriptionContext.Set(user, unit,  techLevel, techType);
                // The required-objects list is hidden for foreign troops.
                RequiredObjectsContext.ShowRequired.Set(false);
            }
            SetViewMode();
        }

        private void SetViewMode()
        {
            if(_currentContext != null)
                _currentContext.Disable();

            // Example: CanBuy with a BlackMarket source activates BlackMarketContext with flags
            // false, true, false; with a NonBuyingSource source, DefaultContext is activated but
            // every visibility flag is false.
            switch(_viewMode)
            {
                case UnitInfoFormMode.CanBuy:
                    switch(CurrentState.Source)
                    {
                        case UnitSource.Default:
                            _currentContext = DefaultContext;
                            // The two trailing booleans are false,false for Default, true,false
                            // for Quest and false,true for NonBuyingSource.
                            DefaultContext.Set(CurrentState.UnitType, CurrentState.OwnerType, false, false);
                            SetContextUIActivity(true, false, false);
                            break;
                        case UnitSource.Quest:
                            _currentContext = DefaultContext;
                            DefaultContext.Set(CurrentState.UnitType, CurrentState.OwnerType, true, false);
                            SetContextUIActivity(true, false, false);
                            break;
                        case UnitSource.BlackMarket:
                            _currentContext = BlackMarketContext;
                            BlackMarketContext.Set(CurrentState.UnitType);
                            SetContextUIActivity(false, true, false);
                            break;
                        case UnitSource.NonBuyingSource:
                            _currentContext = DefaultContext;
                            DefaultContext.Set(CurrentState.UnitType, CurrentState.OwnerType, false, true);
                            SetContextUIActivity(false, false, false);
                            break;
                    }

                    break;

                // These modes hide every panel without choosing a new one.
                case UnitInfoFormMode.SomeMissing:
                case UnitInfoFormMode.DayPurchaseLimitReached:
                case UnitInfoFormMode.NonBuyUnits:
                    SetContextUIActivity(false, false, false);
                    break;
            }

            if(_currentContext != null)
                _currentContext.Enable();
        }

        private void SetContextUIActivity(bool showDefault, bool showBlackMarket, bool showHospital)
        {
            ShowDefaultContext.Set(showDefault);
            ShowBlackmarketContext.Set(showBlackMarket);
            ShowHospitalContext.Set(showHospital);
        }
    }
}
