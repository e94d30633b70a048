/*
 * Drives the action-panel slot for one technology process. Refresh picks the researching,
 * discovering or upgrading technology and fills its fixed details, and RefreshOnNormalized
 * recomputes the timer, progress bar, badge and boost price. Both read the shared _currentTech
 * reference, so Refresh assigns it before it calls RefreshOnNormalized. The stored
 * _currentBoostType then decides what the boost button does: open the boost form, run a free boost
 * command, or ask to confirm a paid purchase.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Forms.ScientificCenter;
using Assets.ViewModel.Base.Forms.TechInfo;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Popups;

namespace Assets.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelResearchContext : RefreshableContext
    {
        #region Nested

        /// <summary>
        /// Its values are cast to int and pushed into BoostType, so the view sees each case as the
        /// member's numeric value.
        /// </summary>
        private enum BoostTypes
        {
            BoostWithItems,
            FreeBoost,
            BoostWithCrystals,
        }

        #endregion

        #region Fields

        // const
        private const int DependedItemsCount = 3;

        /// <summary>
        /// Set by Refresh from the tracked process type and read by every other method. It is null
        /// when no technology is in that process.
        /// </summary>
        private UserRef<SceneObject> _currentTech;
        /// <summary>
        /// Chosen in Refresh and again in RefreshOnNormalized while progress runs.
        /// OnBoostButtonClick reads it to pick the action.
        /// </summary>
        private BoostTypes _currentBoostType;
        private readonly TechProcessType _techProcessType;
        /// <summary>
        /// Only the int constructor sets this. With the TechProcessType constructor it stays 0, so
        /// the badge reads "1/0" or "0/0".
        /// </summary>
        private readonly int _maxProcessCount;
        public readonly StringProperty ResearchBadge = new StringProperty();
        public readonly FloatProperty ResearchProgress = new FloatProperty();
        public readonly StringProperty TimeLeft = new StringProperty();

        public readonly BoolProperty InProgress = new BoolProperty();

        public readonly IntProperty TechId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty LevelName = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly BoolProperty TimeLeftVisibility = new BoolProperty();
        public readonly BoolProperty IsUpgrade = new BoolProperty();
        public readonly Collection<RelatedObjItemContext> DependedItems = new Collection<RelatedObjItemContext>();
        public readonly IntProperty BoostType = new IntProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly BoolProperty HasFreeBoost = new BoolProperty();

        #endregion

        #region Constructors

        public ActionPanelResearchContext(int maxProcessCount)
        {
            _maxProcessCount = maxProcessCount;
            _techProcessType = TechProcessType.Research;
        }

        public ActionPanelResearchContext(TechProcessType type)
        {
            _techProcessType = type;
        }

        #endregion

        #region Overrides than

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.Enable<SceneObject>(user.Technologies.OnChanged);

            Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Sets only the fields that change as time passes. It runs every normalized tick and at
        /// the end of Refresh.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            var currentTech = _currentTech.Get(user);
            var isStarted = currentTech != null && currentTech.ConstructionInfo != null;
            if (isStarted)
            {
                // While the server is still starting the process, it shows no time and an empty
                // bar, and the boost fields keep their old values.
                if (currentTech.ConstructionInfo.IsStartingProgress)
                {
                    TimeLeft.Set(string.Empty);
                    ResearchProgress.Set(0);
                }
                else
                {
                    var leftTime = currentTech.ConstructionInfo.LeftTime;
                    // Time is shown only when more than one second is left, so a finishing process
                    // shows a blank rather than a zero timer.
                    var showTime = leftTime.HasValue && leftTime.Value.TotalSeconds > 1;
                    TimeLeft.Set(!showTime
                        ? string.Empty
                        : FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.ThreeValues));
                    var progress = currentTech.ConstructionInfo.Progress;
                    // Progress comes as a percentage and the bar takes a fraction; for example 40
                    // becomes 0.4, and a missing value becomes 0.
                    ResearchProgress.Set(!progress.HasValue ? 0 : progress.Value / 100.0f);

                    var price = user.Shop.GetInstantObjectBoostPrice(currentTech);
                    // A missing price or a zero gold cost counts as a free boost, and that case
                    // takes priority over owned boost items.
                    var isFree = price == null || price.GoldMoney == 0;
                    _currentBoostType = (isFree
                        ? BoostTypes.FreeBoost
                        : (BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems)
                            ? BoostTypes.BoostWithItems
                            : BoostTypes.BoostWithCrystals));
                    HasFreeBoost.Set(isFree);
                    // When the boost is free, price may be null, so GoldMoney is read only on the
                    // paid path; a free boost shows a cost of 0.
                    BoostCost.Set(!isFree ? (int)price.GoldMoney : 0);
                    BoostType.Set((int) _currentBoostType);
                }
            }
            else
            {
                TimeLeft.Set(string.Empty);
                ResearchProgress.Set(0);
                HasFreeBoost.Set(false);
            }

            // Format arguments are swapped so the running count comes first. With max 3 and a
            // started process the badge is "1/3", otherwise "0/3".
            ResearchBadge.SetWithFormat("{1}/{0}", _maxProcessCount, isStarted ? 1 : 0);
        }

        protected override void Refresh(UserReadContext user)
        {
            // TechProcessType values not listed here leave _currentTech as it was.
            switch (_techProcessType)
            {
                case TechProcessType.Research:
                    _currentTech = new UserRef<SceneObject>(user, user.Technologies.ResearchingTechnology);
                    break;
                case TechProcessType.Discovering:
                    _currentTech = new UserRef<SceneObject>(user, user.Technologies.DiscoveringTechnology);
                    break;
                case TechProcessType.Update:
                    _currentTech = new UserRef<SceneObject>(user, user.Technologies.UpgradingTechnology);
                    break;
            }

            // Called before the details so the timer, bar and badge are current even when the
            // method returns early because nothing is in progress.
            RefreshOnNormalized(user);

            InProgress.Set(!_currentTech.IsNull);
            if (!InProgress)
                return;

            var currentTech = _currentTech.Get(user);
            TechId.Set(currentTech.TypeId);
            Name.Set(currentTech.Type.Name);
            LevelName.SetLocalizedValue("forms-techInfo-level", currentTech.Level,
                currentTech.MaxLevel);
            // Level 0 means a first study, which shows the bonus text. Any higher level shows the
            // upgrade text and sets IsUpgrade.
            Description.Set(currentTech.Level != 0
                ? currentTech.Type.TechnologyInfo.UpgradeDescription
                : currentTech.Type.TechnologyInfo.BonusDescription);
            IsUpgrade.Set(currentTech.Level != 0);

            if (IsUpgrade)
            {
                var depTypes = StaticData.GetDependentTroops(currentTech.Type, currentTech.Level);
                // For upgrades the panel lists at most three dependent troop types. Otherwise it
                // lists at most three required objects through GetRequiredObjList.
                DependedItems.Set(depTypes.Take(DependedItemsCount).Select(type => ContextUtils.Make<RelatedObjItemContext, SceneObjectType>(type)));
            }
            else
                DependedItems.Set(
                    GetRequiredObjList(StaticData.GetDepenedRequireds(currentTech.Type, true), DependedItemsCount));

            var items = StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[5];

            // Picks item boosting if any catalogue entry under that key matches a bought item's
            // TypeId. The closing RefreshOnNormalized call may still replace this with the free or
            // price-based choice while progress runs.
            _currentBoostType =
                (items.Any(
                    item => user.BlackMarket.BoughtItems.FirstOrDefault(bi => item.Id == (int) bi.TypeId) != null))
                    ? BoostTypes.BoostWithItems
                    : BoostTypes.BoostWithCrystals;
            BoostType.Set((int) _currentBoostType);

            RefreshOnNormalized(user);
        }

        /// <summary>
        /// Design-time data with fixed values, so the layout can be previewed without a user.
        /// </summary>
        protected override void RefreshFake()
        {
            ResearchBadge.Set("0/1");
            ResearchProgress.Set(0.4f);

            InProgress.Set(true);
            HasFreeBoost.Set(true);
            TimeLeft.Set("13м. 45с.");

            TechId.Set(1091);
            Name.Set("Конная кавалерия");
            Description.Set("Очень длинное описание");

            DependedItems.SetFake(DependedItemsCount);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stops after count items through the post-decrement check. With count 3, the fourth
        /// object sees 0 and breaks. Items are built lazily as the collection enumerates them.
        /// </summary>
        protected IEnumerable<RelatedObjItemContext.State> GetRequiredObjList(
            IEnumerable<RequiredObject> requiredObjects, int count)
        {
            foreach (var requiredObject in requiredObjects)
            {
                if (count-- <= 0)
                    break;

                var state = new RelatedObjItemContext.State()
                {
                    RequiredObject = requiredObject,
                    ShowSeparator = false
                };
                yield return state;
            }
        }

        #endregion

        #region Events

        public void ToResearchCenter()
        {
            AppViewModel.Forms.Open(FormType.ScientificCenterForm,
                new ScientificCenterContext.State()
                {
                    TabToOpen = ScientificCenterContext.Tab.TechTree
                });
        }

        public void OnTechClick()
        {
            AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(_currentTech));
        }

        /// <summary>
        /// Does nothing when no technology is in progress, so the boost command never gets an empty
        /// reference.
        /// </summary>
        public void OnBoostButtonClick()
        {
            if (_currentTech.IsNull) return;
            switch (_currentBoostType)
            {
                case BoostTypes.BoostWithItems:
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_currentTech));
                    break;
                case BoostTypes.FreeBoost:
                    var buyCmd = new BuyTechnologyBoostCmd(_currentTech);
                    buyCmd.Execute();
                    break;
                case BoostTypes.BoostWithCrystals:
                    Resources price;
                    // The price is read inside the using block, so the user read context is
                    // released before any form or popup opens.
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        price = user.Shop.GetInstantObjectBoostPrice(_currentTech.Get(user));
                    // The confirmation popup opens only when CheckAndOpen returns true. Confirming
                    // runs the boost command's Execute.
                    if (MiniBankHelper.CheckAndOpen(price))
                    {
                        var microtransaction = new BuyTechnologyBoostCmd(_currentTech);
                        AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                            PurchaseConfirmationContext.State.MakePurchaseConfirmation(price, microtransaction.Execute));
                    }
                    break;
            }
        }

        #endregion
    }
}
