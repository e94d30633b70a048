using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Dependencies.Logging;
using Assets.Model.Base;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.DropDown;
using Assets.ViewModel.Base.Controls.TrophyItems;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Forms.Gems
{
    /// <summary>
    /// Filterable list of owned gems and gem chests. Parent tabs switch it between modes through
    /// Set.
    /// </summary>
    public class GemsStorageControlContext : RefreshableContext, ISettableContext<GemsStorageControlContext.Params>
    {
        public enum State
        {
            None,
            Activation,
            Crafting
        }

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private GemsHelper.FilterGemTroopsType _filterGemByTroopsType;
        /// <summary>
        /// -1 means no troop group filter.
        /// </summary>
        private int _filterGemByTroopsGroup = -1;
        /// <summary>
        /// Item order must match the FilterGemTroopsType values, because the dropdown index is cast
        /// straight to that enum.
        /// </summary>
        private readonly string[] _filterListGemsTypes =
            {
                "forms-troopsInfo-filterAll",
                "forms-troopsInfo-filterAttack",
                "forms-troopsInfo-filterDefense"
            };

        /// <summary>
        /// Item order must match the index switch in OnGemsPurposeSelected.
        /// </summary>
        private readonly string[] _filterListGemsPurpose =
            {
                "forms-troopsInfo-filterAll",
                "forms-unitInfo-troopsGroupInfantry",
                "forms-unitInfo-troopsGroupCavalery",
                "forms-common-troopsOrderIdArtillery",
                "forms-common-troopsOrderIdAerospace"
            };

        private Action<long, int, int> _onGemSelected;
        private int _gemLabLevel;

        public readonly IntProperty StorageSate = new IntProperty();
        public readonly DropDownContext GemsTypeDropDownItems = new DropDownContext();
        public readonly DropDownContext GemsPurposeDropDownItems = new DropDownContext();
        public readonly BoolProperty StorageDisabled = new BoolProperty();
        public readonly Collection<TrophyItemRegularContext> CollectionGemsItems = new Collection<TrophyItemRegularContext>();
        public readonly BoolProperty GemsCollectionEmty = new BoolProperty();
        public readonly StringProperty GemsCollectionEmtyText = new StringProperty();
        public readonly StringProperty TitleText = new StringProperty();

        public GemsStorageControlContext()
        {
        }

        public void Set(Params value)
        {
            StorageSate.Set((int) value.StorageState);
            // The crafting title is also used for State.None.
            TitleText.Set(value.StorageState == State.Activation ? Localizer.Instance.Localize("forms-gems-activationGemsStorageTitle") : Localizer.Instance.Localize("forms-gems-craftingGemsStorage-title"));
            _onGemSelected = value.GemSeletedAction;
            // Only marks the list as dirty; the rebuild happens on the next Refresh.
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Rebuilds the list when gems or shop purchases change, so newly bought chests show
            // up.
            Subscriber.Enable(user.Gem.OnChanged);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            // In None mode (Info tab) the list is not rebuilt.
            if (StorageSate.Value == (int)State.None)
                return;
            
            var gemLab = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab, 0);
            if(gemLab == null)
                return;
            
            _gemLabLevel = gemLab.Level;
            
            IList<SceneObject> gems;
            List<UserBlackMarketItem> chests;
            GetGemsItems(user, out gems, out chests);
            
            GemItemsFiltering(user, gems, chests);
        }

        private void GetGemsItems(UserReadContext user, out IList<SceneObject> gems, out List<UserBlackMarketItem> chests)
        {
            gems = user.Gem.Gems;
            // Only shop items with type ids 400 to 411, inclusive, count as gem chests.
            chests = user.BlackMarket.BoughtItems.Where(bmi => (int) bmi.TypeId >= 400 && (int) bmi.TypeId <= 411).ToList();
        }

        private void FillCollectionGemItems(UserReadContext user, List<SceneObject> gems, List<UserBlackMarketItem> chests)
        {
            var gemsVoList = GemsHelper.GetGemsVoList(gems, chests);

            CollectionGemsItems.Set(user, gemsVoList.Select(gemVo => new Parameters
                {
                    GemId = gemVo.Id,
                    TypeId = gemVo.TypeId,
                    GemLevel = gemVo.Level,
                    OnGemSelected = _onGemSelected,
                    Count = gemVo.Count,
                    Trophy = gemVo.Type,
                    GemActivationAllowed = GemsHelper.GetGemActivationState(_gemLabLevel, StorageSate.Value == (int)State.Activation ? gemVo.Level : gemVo.Level + 1)
                }));

            // Nothing owned at all shows one text; owned items that are all hidden by the filters
            // show the other.
            if ((gems == null || gems.Count == 0) && (chests == null || chests.Count == 0))
            {
                GemsCollectionEmtyText.Set(Localizer.Instance.Localize("forms-gems-storageControl-emptyListText"));
                GemsCollectionEmty.Set(true);
            }
            else
            {
                if (CollectionGemsItems.Count == 0)
                {
                    GemsCollectionEmtyText.Set(Localizer.Instance.Localize("forms-gems-storageControl-emptyListText2"));
                    GemsCollectionEmty.Set(true);
                }
                else
                {
                    GemsCollectionEmty.Set(false);
                }
            }
        }

        protected override void OnEnabled()
        {
            // Filters reset to "all" in the dropdowns and in the private filter fields on every
            // enable.
            _filterGemByTroopsType = GemsHelper.FilterGemTroopsType.All;
            _filterGemByTroopsGroup = -1;
            MarkAsDirty();
            GemsTypeDropDownItems.Set(_filterListGemsTypes, 0, true);
            GemsPurposeDropDownItems.Set(_filterListGemsPurpose, 0, true);
            GemsTypeDropDownItems.OnItemSelected -= OnGemsTypeSelected;
            GemsTypeDropDownItems.OnItemSelected += OnGemsTypeSelected;
            GemsPurposeDropDownItems.OnItemSelected -= OnGemsPurposeSelected;
            GemsPurposeDropDownItems.OnItemSelected += OnGemsPurposeSelected;
        }

        private void GemItemsFiltering(UserReadContext user, IList<SceneObject> gems, List<UserBlackMarketItem> chests)
        {
            List<SceneObject> filterGems = null;
            if (gems != null && gems.Count > 0)
                filterGems = gems.Where(SendGemsToFiltering).ToList();

            // Sort cutoff: lab level + 2 in activation, + 1 in crafting. Example: lab level 3
            // gives 5 or 4.
            var gemLevelHighest = StorageSate.Value == (int) State.Activation ? _gemLabLevel + 2 : _gemLabLevel + 1;
            if (filterGems != null)
                filterGems.Sort((gem1, gem2) => GemsHelper.SortGemsByInfluenceType(gem1, gem2, gemLevelHighest));
            // Sorts the list in place, and that list is also the one shown.
            chests.Sort(GemsHelper.SortGemChestsRemovalsByTypeId);

            FillCollectionGemItems(user, filterGems, chests);
        }

        private bool SendGemsToFiltering(SceneObject gem)
        {
            var typeFilter = false;
            bool troopsGroupFilter = true;

            // Despite its name, this flag is true for gems with an attack bonus at their first
            // level. It is checked against the Attack filter.
            var gemInfluenceIsDeffence = gem.Type.GemInfo.LevelInfos.First().Bonus.AttackBonus > 0 ? true : false;

            if (_filterGemByTroopsType == GemsHelper.FilterGemTroopsType.All)
                typeFilter = true;
            else if (_filterGemByTroopsType == GemsHelper.FilterGemTroopsType.Attack && gemInfluenceIsDeffence == true)
                typeFilter = true;
            else if (_filterGemByTroopsType == GemsHelper.FilterGemTroopsType.Deffence && gemInfluenceIsDeffence == false)
                typeFilter = true;

            if (_filterGemByTroopsGroup != -1)
            {
                // Only the first affected troop type decides the gem's group.
                var gemInfluenceTypeId = gem.Type.GemInfo.AffectedTypes.First();
                var sceneObjectType = StaticData.GetObjectType(gemInfluenceTypeId);
                var troopsGroupId = sceneObjectType.TroopsInfo.GroupId;

                troopsGroupFilter = _filterGemByTroopsGroup == (int) troopsGroupId;
            }

            return typeFilter && troopsGroupFilter;
        }

        private void OnGemsTypeSelected()
        {
            // Picking the same entry again does not rebuild the list.
            if ((GemsHelper.FilterGemTroopsType) GemsTypeDropDownItems.Index == _filterGemByTroopsType)
                return;

            _filterGemByTroopsType = (GemsHelper.FilterGemTroopsType) GemsTypeDropDownItems.Index;

            using(var user = AppModel.ReadUser())
            {
                IList<SceneObject> gems;
                List<UserBlackMarketItem> chests;
                GetGemsItems(user, out gems, out chests);
            
                GemItemsFiltering(user, gems, chests);
            }
        }

        private void OnGemsPurposeSelected()
        {
            // Indices outside 0 to 4 keep the previous group filter.
            switch (GemsPurposeDropDownItems.Index)
            {
                case 0:
                    _filterGemByTroopsGroup = -1;
                    break;
                case 1:
                    _filterGemByTroopsGroup = (int) TroopsGroupId.Infantry;
                    break;
                case 2:
                    _filterGemByTroopsGroup = (int) TroopsGroupId.Armoured;
                    break;
                case 3:
                    _filterGemByTroopsGroup = (int) TroopsGroupId.Artillery;
                    break;
                case 4:
                    _filterGemByTroopsGroup = (int) TroopsGroupId.Aerospace;
                    break;
            }

            using(var user = AppModel.ReadUser())
            {
                IList<SceneObject> gems;
                List<UserBlackMarketItem> chests;
                GetGemsItems(user, out gems, out chests);
            
                GemItemsFiltering(user, gems, chests);
            }
        }

        public class Params
        {
            public State StorageState;
            public Action<long, int, int> GemSeletedAction;
        }
    }
}
