/*
 * Groups the resource displays for a price or balance and fills them from a Resources object. Set
 * writes the basic resources and skill points. When a shortfall object is passed, each resource is
 * marked as enough only if its missing amount is zero or less. SetConstructionBlocks and
 * SetBlackMarketPack fill the extra displays separately, and ClearAdditional zeroes them.
 * IsHideEmpty is pushed down to the child displays, and IsVisible is true when any child would be
 * shown.
 */
namespace Assets.ViewModel.Base.Controls
{
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
    using Assets.ViewModel.Base.Common.Contextes;

    using JetBrains.Annotations;

    public class ResourcesContext : SimpleContext
    {
        #region Fields and Properties
        /// <summary>
        /// Holds the last object passed to Set, including null.
        /// </summary>
        [CanBeNull]
        public Resources Resources;

        public readonly ResourceContext Money = new ResourceContext();

        public readonly ResourceContext Uranium = new ResourceContext();

        public readonly ResourceContext Titanite = new ResourceContext();

        public readonly ResourceContext ProtoCrystals = new ResourceContext();

        public readonly ResourceContext GoldMoney = new ResourceContext();

        public readonly ResourceContext SkillPoints = new ResourceContext();

        public readonly ResourceContext Biochips = new ResourceContext();
        public readonly ResourceContext ConstructionBlocks = new ResourceContext();
        public readonly ResourceContext ConstructionItems = new ResourceContext();
        public readonly ResourceContext UpgradeBuilding = new ResourceContext();
        public readonly ResourceContext UpgradeTechnology1 = new ResourceContext();
        public readonly ResourceContext UpgradeTechnology2 = new ResourceContext();
        private bool _isHideEmpty = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Setting this copies the flag to all twelve child displays, and each child then refreshes
        /// its own visibility.
        /// </summary>
        public bool IsHideEmpty
        {
            get
            {
                return _isHideEmpty;
            }
            set
            {
                _isHideEmpty = value;
                this.Money.IsHideEmpty = _isHideEmpty;
                this.Uranium.IsHideEmpty = _isHideEmpty;
                this.Titanite.IsHideEmpty = _isHideEmpty;
                this.GoldMoney.IsHideEmpty = _isHideEmpty;
                this.ProtoCrystals.IsHideEmpty = _isHideEmpty;
                this.SkillPoints.IsHideEmpty = _isHideEmpty;
                this.Biochips.IsHideEmpty = _isHideEmpty;
                this.ConstructionBlocks.IsHideEmpty = _isHideEmpty;
                this.UpgradeBuilding.IsHideEmpty = _isHideEmpty;
                this.UpgradeTechnology1.IsHideEmpty = _isHideEmpty;
                this.UpgradeTechnology2.IsHideEmpty = _isHideEmpty;
                this.ConstructionItems.IsHideEmpty = _isHideEmpty;
            }
        }

        /// <summary>
        /// A single child that passes its own check makes the group visible; for example, with
        /// hiding on and only Uranium at 3, this is true.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.Money.IsVisible || this.Uranium.IsVisible || this.Titanite.IsVisible
                       || this.GoldMoney.IsVisible || this.ProtoCrystals.IsVisible || this.SkillPoints.IsVisible
                       || this.Biochips.IsVisible || this.ConstructionBlocks.IsVisible || this.ConstructionItems.IsVisible
                       || this.UpgradeBuilding.IsVisible || this.UpgradeTechnology1.IsVisible
                       || this.UpgradeTechnology2.IsVisible;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Set takes one of three branches. With no resources it zeros the base displays and the
        /// extras. A plain set copies each amount and the skillPoints argument and leaves the
        /// extras alone. A set with missingResources also flags each resource and clears the
        /// extras, so pack values set earlier are reset.
        /// </summary>
        public void Set([CanBeNull] Resources resources, string postValue = "", Resources missingResources = null, int skillPoints = 0)
        {
            this.Resources = resources;

            if (resources == null)
            {
                // These zeros keep the default isEnough of true, so with hiding on the displays
                // are hidden but not flagged as short.
                this.Money.SetValue(0, postValue);
                this.Uranium.SetValue(0, postValue);
                this.Titanite.SetValue(0, postValue);
                this.GoldMoney.SetValue(0, postValue);
                this.ProtoCrystals.SetValue(0, postValue);
                this.Biochips.SetValue(0, postValue);
                this.SkillPoints.SetValue(0, postValue);
                this.ConstructionItems.SetValue(0, postValue);
                ClearAdditional();
                return;
            }

            // Without a shortfall object every display keeps isEnough true. The extras are not
            // cleared, so construction blocks or packs set earlier stay visible.
            if (missingResources == null)
            {
                this.Money.SetValue(resources.Money, postValue);
                this.Uranium.SetValue(resources.Uranium, postValue);
                this.Titanite.SetValue(resources.Titanite, postValue);
                this.GoldMoney.SetValue(resources.GoldMoney, postValue);
                this.ProtoCrystals.SetValue(resources.BlackCrystals, postValue);
                this.Biochips.SetValue(resources.Biochips, postValue);
                this.ConstructionItems.SetValue(resources.ConstructionItems, postValue);
                // Skill points come from the separate argument, not from the resources object.
                this.SkillPoints.SetValue(skillPoints, postValue);
                return;
            }

                // A missing amount of zero or below counts as enough. For example, a missing Money
                // of 150 marks Money as short, while the shown amount stays the resources value.
                this.Money.SetValue(resources.Money, postValue, missingResources.Money <= 0);
                this.Uranium.SetValue(resources.Uranium, postValue, missingResources.Uranium <= 0);
                this.Titanite.SetValue(resources.Titanite, postValue, missingResources.Titanite <= 0);
                this.GoldMoney.SetValue(resources.GoldMoney, postValue, missingResources.GoldMoney <= 0);
                this.Biochips.SetValue(resources.Biochips, postValue, missingResources.Biochips <= 0);
                this.ProtoCrystals.SetValue(
                    resources.BlackCrystals, postValue, missingResources.BlackCrystals <= 0);
                this.ConstructionItems.SetValue(
                    resources.ConstructionItems, postValue, missingResources.ConstructionItems <= 0);
                // In this branch skill points always show zero and are flagged not enough,
                // whatever skillPoints was passed.
                this.SkillPoints.SetValue(0, postValue, false);
                ClearAdditional();
        }

        public void SetConstructionBlocks(double quantity, bool isEnough, string postValue = "")
        {
                this.ConstructionBlocks.SetValue(quantity, postValue, isEnough);
        }

        public void SetBlackMarketPack(BlackMarketPackType type, double count, bool isEnough, string postValue ="")
        {
            switch (type)
            {
                case BlackMarketPackType.UpgradeBuilding:
                    this.UpgradeBuilding.SetValue(count, postValue, isEnough);
                    break;
                case BlackMarketPackType.UpgradeTechnology1:
                    this.UpgradeTechnology1.SetValue(count, postValue, isEnough);
                    break;
                case BlackMarketPackType.UpgradeTechnology2:
                    this.UpgradeTechnology2.SetValue(count, postValue, isEnough);
                    break;
            }
        }

        /// <summary>
        /// Zeroes the four extra displays with isEnough false; ConstructionItems is a base resource
        /// and is not touched here.
        /// </summary>
        public void ClearAdditional()
        {
            this.ConstructionBlocks.SetValue(0, string.Empty, false);
            this.UpgradeBuilding.SetValue(0, string.Empty, false);
            this.UpgradeTechnology1.SetValue(0, string.Empty, false);
            this.UpgradeTechnology2.SetValue(0, string.Empty, false);
        }

        #endregion
    }
}
