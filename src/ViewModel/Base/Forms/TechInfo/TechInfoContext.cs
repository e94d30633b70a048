/*
 * Shows one technology in a form: its level, descriptions, bonus table, requirements, drawing
 * parts, price, boost and construction progress. A State names the technology's scene object, and
 * every Set* method resolves that object again through the given user read context. Refresh
 * rebuilds everything through SetTechInfo. RefreshOnNormalized only updates progress, resources
 * and price. Subscribe records the current level, so that a later refresh at a different level
 * closes the form, or returns to the previous form when it was opened from the tech tree.
 * OnBuyClick, OnBoostClick and OnCancelClick run shop commands, some after checks that can open
 * popups instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using static Assets.Model.Base.Gameplay.Common.Resources;
using Assets.Model.Base.Gameplay.Common.SceneObjects;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Model.Base.Gameplay.Quests;
using Assets.Model.Base.Gameplay.Shop;
using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
using Assets.Model.Base.Gameplay.Shop.Commands;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Users;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Forms.Boost;
using Assets.ViewModel.Base.Popups;
using Assets.Model.Base.Gameplay.Quests.Completions;
using Assets.Model.Base.Common.Localization;

namespace Assets.ViewModel.Base.Forms.TechInfo
{
    /// <summary>
    /// Each public property below holds one value or list that the form shows. Each Set* method
    /// fills one group of them from the scene object resolved from CurrentState, so the order of
    /// those calls in SetTechInfo matters where one group reads another.
    /// </summary>
    public class TechInfoContext : FormContext<TechInfoContext.State>
    {
        public readonly StringProperty Level = new StringProperty();
        public readonly IntProperty TechId = new IntProperty();
        public readonly StringProperty CommonDescription = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly BoolProperty IsUpgrade = new BoolProperty();
        public readonly BoolProperty UpgradeOrDevelopingLabel = new BoolProperty();
        public readonly BoolProperty IsUpgradable = new BoolProperty();
        public readonly StringProperty CurrentBonus = new StringProperty();
        public readonly StringProperty NextBonus = new StringProperty();
        public readonly RelatedObjItemContext DependedUnit = new RelatedObjItemContext();
        public readonly BoolProperty ShowDepended = new BoolProperty();
        /// <summary>
        /// Starts true and keeps that value until SetProgress first sets it from the shop's cancel
        /// time left.
        /// </summary>
        public readonly BoolProperty ShowCancel = new BoolProperty(true);
        public readonly BoolProperty IsDeveloping = new BoolProperty();
        public readonly Collection<RelatedObjItemContext> DependedItems = new Collection<RelatedObjItemContext>();
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly TechnologySaleInfoContext SaleInfo = new TechnologySaleInfoContext();
        public readonly BoolProperty ProgressVisibility = new BoolProperty(false);
        public readonly StringProperty DevelopTime = new StringProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly BoolProperty FreeBoost = new BoolProperty();
        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly BoolProperty ShowDuration = new BoolProperty();
        public readonly StringProperty BoostText = new StringProperty();
        public readonly StringProperty ExperienceString = new StringProperty();
        public readonly StringProperty TimeString = new StringProperty();
        public readonly BoolProperty ShowNextBonus = new BoolProperty();
        /// <summary>
        /// Remaining construction time in seconds, written only by ResetProgress. It is positive
        /// infinity when no timing is known.
        /// </summary>
        public readonly FloatProperty LeftTime = new FloatProperty();
        /// <summary>
        /// Construction progress as a 0..1 fraction, the model's percentage divided by 100. It is
        /// written together with LeftTime.
        /// </summary>
        public readonly FloatProperty StartValue = new FloatProperty();
        public readonly BoolProperty IsRequirementsBlockAvailable = new BoolProperty();
        public readonly Collection<RelatedObjItemContext> RequiredObjects = new Collection<RelatedObjItemContext>();
        public readonly BoolProperty IsDrawingsBlockAvailable = new BoolProperty();
        public readonly StringProperty DrawingsCount = new StringProperty();
        public readonly Collection<DrawingContext> Drawings = new Collection<DrawingContext>();
        public readonly StringProperty DrawingInfo = new StringProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();
        public readonly BoolProperty IsSpecific = new BoolProperty();
        public readonly StringProperty SpecificDescription = new StringProperty();
        public readonly StringProperty SpecificPropertyName = new StringProperty();
        public readonly ContextList<TechInfoSpecificTableItemContext> SpecificTableItems = new ContextList<TechInfoSpecificTableItemContext>();
        public readonly BoolProperty ShowBlackCrystalsDescription = new BoolProperty();
        public readonly StringProperty BlackCrystalsDescription = new StringProperty();

        /// <summary>
        /// In-progress flag last seen by SetProgress. A change in this flag is what triggers
        /// ResetProgress. Refresh sets it back to false before a full rebuild.
        /// </summary>
        private bool _wasInProgress;
        /// <summary>
        /// Set while a free boost command is running, so repeated clicks do not start a second
        /// command. Both the finished and the cancelled-or-error callbacks clear it.
        /// </summary>
        private bool _isBoostProcessInProgress;
        /// <summary>
        /// Level captured in Subscribe. SetTechInfo compares the current level with it to detect a
        /// finished upgrade.
        /// </summary>
        private int _lastLevel;

        /// <summary>
        /// Identifies which technology the form shows, plus how to leave it. Every constructor
        /// except the parameterless one ends up with a UserRef to the user's technology scene
        /// object.
        /// </summary>
        public class State
        {
            public UserRef<SceneObject> SceneObjectRef;
            /// <summary>
            /// Makes OnFinish go back to the previous form instead of closing all forms.
            /// </summary>
            public bool FromTechTree;

            public State()
            {
            }

            public State(UserRef<SceneObject> soRef)
            {
                SceneObjectRef = soRef;
            }

            public State(UserReadContext user, SceneObject so)
                : this(new UserRef<SceneObject>(user, so))
            {
            }

            /// <summary>
            /// Looks up the user's technology object by the type's id instead of taking a scene
            /// object directly.
            /// </summary>
            public State(UserReadContext user, SceneObjectType type)
                : this(new UserRef<SceneObject>(user, user.Technologies[type.Id]))
            {
            }

            /// <summary>
            /// Opens its own read context through ReadUserOrUseCurrent and disposes it once the
            /// reference is built. This lets the state be created without a context in hand.
            /// </summary>
            public State(int sceneObjectTypeId)
            {
                using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                {
                    SceneObject so = user.Technologies[sceneObjectTypeId];
                    SceneObjectRef = new UserRef<SceneObject>(user, so);
                }
            }

            public State(SceneObjectType type)
                : this(type.Id)
            {
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(user);

            // The level at subscription time becomes the baseline; a later refresh that sees a
            // different level calls OnFinish.
            _lastLevel = so.Level;

            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable(so.Buyable.OnChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionStarted);
            // The added and removed drawing filters read the TechId property at event time. They
            // only react to the drawing type linked to this technology, and they never react when
            // that technology has no drawing (null gives false). TechId is filled by
            // SetCommonData.
            Subscriber.Enable(user.Drawings.OnAdded, o => { var d = StaticData.GetDrawingForTechnology(TechId); return d != null && o.TypeId == d.Id; });
            Subscriber.Enable(user.Drawings.OnRemoved, o => { var d = StaticData.GetDrawingForTechnology(TechId); return d != null && o.TypeId == d.Id; });
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
        }

        /// <summary>
        /// Leaves the form. It goes back to the previous form when opened from the tech tree, and
        /// otherwise closes it.
        /// </summary>
        private void OnFinish()
        {
            if (CurrentState.FromTechTree)
                AppViewModel.Forms.OpenPrevious();
            else
                AppViewModel.Forms.Close();
        }

        protected override void Refresh(UserReadContext user)
        {
            // Refuses to build without static data while the app model is active, or without a
            // state, since every Set* method depends on both.
            if (AppModel.IsActive && StaticData.Current == null)
                throw new InvalidOperationException("Cannot init TechInfo without StaticData");
            if (CurrentState == null)
                throw new InvalidOperationException("CurrentState is null");

            // Clearing the flag makes the next SetProgress call see a change whenever construction
            // is running, so the progress start value and time are re-read.
            _wasInProgress = false;
            SetTechInfo(user);
        }

        /// <summary>
        /// Lighter refresh path: only progress, price resources, boost and availability are
        /// updated, not descriptions, tables or requirement lists.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadContext user)
        {
            SetProgress(user);
            SetResourcesData(user);
            SetPriceData(user);
        }

        /// <summary>
        /// Empties the three lists so that any section not refilled in this pass shows nothing. For
        /// example, DependedItems stays empty for technologies already above level 0.
        /// </summary>
        private void Clear()
        {
            Drawings.Set(null);
            DependedItems.Set(null);
            RequiredObjects.Set(null);
        }

        /// <summary>
        /// Full rebuild. The order matters: SetSpecificData sets IsSpecific before SetUpgradeData
        /// reads it, and SetDependedData sets IsDeveloping before SetPriceData picks its experience
        /// and time labels. If the scene object cannot be resolved, only the lists are cleared.
        /// </summary>
        private void SetTechInfo(UserReadContext user)
        {
            Clear();
            SceneObject so = CurrentState.SceneObjectRef.Get(user);
            if (so == null)
                return;
            // A level different from the one recorded in Subscribe means an upgrade completed
            // while the form was open. The form is left, although the fields below are still
            // filled in this pass.
            if (so.Level != _lastLevel)
            {
                OnFinish();
            }
            TitleText.SetLocalizedValue("forms-techInfo-technology", so.Type.Name);
            SetProgress(user);
            SetCommonData(user);
            IsDeveloped.Set(GetIsDeveloped(so));
            SetSpecificData(user);
            SetUpgradeData(user);
            SetDependedData(user);
            SetRequiredObjects(so);
            SetPriceData(user);
            SetDrawingsData(user);
            SetBlackCrystalsInfo(so);
            // Only attempted while the user's mail has no first scroll report.
            if (!MailHelper.ContainsFirstScrollReport(user))
            {
                QuestCompletionByClient.TryComplete(user,
                                                    QuestCompletionByClientCode.OpenAdviser,
                                                    4);
            }

        }
        /// <summary>
        /// The description is shown only when the technology's sale price includes black crystals.
        /// A missing sale info or price counts as no black crystals.
        /// </summary>
        private void SetBlackCrystalsInfo(SceneObject so)
        {
            ShowBlackCrystalsDescription.Set(so.SaleableInfo != null
                                             && so.SaleableInfo.Price != null
                                             && so.SaleableInfo.Price.BlackCrystals > 0);
            // The localized text is written once, while the property is still empty, and is reused
            // on later refreshes.
            if (ShowBlackCrystalsDescription && string.IsNullOrEmpty(BlackCrystalsDescription.Value))
            {
                BlackCrystalsDescription.SetLocalizedValue("forms-techInfo-blackCrystalsDescription");
            }
        }

        /// <summary>
        /// Developed means fully upgraded: the current level equals the maximum level.
        /// </summary>
        private bool GetIsDeveloped(SceneObject so)
        {
            return so.Level == so.MaxLevel;
        }

        private void SetCommonData(UserReadContext user)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(user);
            Level.SetLocalizedValue("forms-techInfo-level", so.Level, so.MaxLevel);
            TechId.Set(so.Type.Id);
            // An unresearched technology (level 0) shows its bonus description; once researched it
            // shows the upgrade description instead.
            CommonDescription.Set(so.Level == 0
                                      ? so.Type.TechnologyInfo.BonusDescription
                                      : so.Type.TechnologyInfo.UpgradeDescription);
            Description.Set(so.Type.Description);
        }

        /// <summary>
        /// Builds a current-versus-next table for the army count and army size technologies only.
        /// For other types, IsSpecific becomes false and the table is left untouched.
        /// </summary>
        private void SetSpecificData(UserReadContext user)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(user);
            ILocalizator lz = Localizer.Instance;

            IsSpecific.Set(so.TypeId == (int)TechnologyTypeId.NumberOfArmies
                           || so.TypeId == (int)TechnologyTypeId.ArmySize);
            if (IsSpecific)
            {
                TechnologyLevelInfo currentLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.Level);
                // The next level info can be null, for example at the maximum level. In that case
                // every Next column shows 0.
                TechnologyLevelInfo nextLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel);

                switch (so.TypeId)
                {
                    case (int)TechnologyTypeId.NumberOfArmies:
                        {
                            SpecificDescription.SetLocalizedValue("forms-techInfo-specific-count-description");
                            SpecificPropertyName.SetLocalizedValue("forms-techInfo-specific-count");
                            SpecificTableItems.Set(new[]
                            {
                                new TechInfoSpecificTableItemContext.State
                                {
                                    PropertyName = lz.Localize("forms-techInfo-specific-count-forUnits"),
                                    Current = currentLevelInfo.UnitCountLimitBonus.AttackCount,
                                    Next = nextLevelInfo == null ? 0 : nextLevelInfo.UnitCountLimitBonus.AttackCount
                                },
                                new TechInfoSpecificTableItemContext.State
                                {
                                    PropertyName = lz.Localize("forms-techInfo-specific-count-forCaravans"),
                                    Current = currentLevelInfo.UnitCountLimitBonus.CaravansCount,
                                    Next = nextLevelInfo == null ? 0 : nextLevelInfo.UnitCountLimitBonus.CaravansCount
                                },
                                new TechInfoSpecificTableItemContext.State
                                {
                                    PropertyName = lz.Localize("forms-techInfo-specific-count-forRecon"),
                                    Current = currentLevelInfo.UnitCountLimitBonus.ReconCount,
                                    Next = nextLevelInfo == null ? 0 : nextLevelInfo.UnitCountLimitBonus.ReconCount
                                }
                            }
                            );
                        }
                        break;
                    case (int)TechnologyTypeId.ArmySize:
                        {
                            SpecificDescription.SetLocalizedValue("forms-techInfo-specific-orderSize-description");
                            SpecificPropertyName.SetLocalizedValue("forms-techInfo-specific-orderSize");
                            var list = new List<TechInfoSpecificTableItemContext.State>
                            {
                                new TechInfoSpecificTableItemContext.State
                                {
                                    PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forSector"),
                                    Current = currentLevelInfo.ArmySizeLimitBonus.SingleLimit,
                                    Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.SingleLimit
                                },
                                new TechInfoSpecificTableItemContext.State
                                {
                                    PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forLocation"),
                                    Current = currentLevelInfo.ArmySizeLimitBonus.SingleLimit,
                                    Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.SingleLimit
                                },
                                new TechInfoSpecificTableItemContext.State
                                {
                                    PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forLocationCooperative"),
                                    Current = currentLevelInfo.ArmySizeLimitBonus.CooperativeMineLimit,
                                    Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.CooperativeMineLimit
                                }
                            };
                            // Adds one row per emitter limit of the current level, numbered from
                            // 1. With two emitter limits, the rows are localized with 1 and 2. The
                            // Next value reads the next level's list at the same index.
                            list.AddRange(so.Type.TechnologyInfo.GetLevelInfo(so.Level).ArmySizeLimitBonus.EmitterLimits.Select(
                                (t, i) => new TechInfoSpecificTableItemContext.State
                                {
                                    PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forEmitters", i + 1),
                                    Current = currentLevelInfo.ArmySizeLimitBonus.EmitterLimits[i],
                                    Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.EmitterLimits[i]
                                })
                                );
                            SpecificTableItems.Set(list);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the current and next bonus values for upgrades. IsUpgrade requires level above 0,
        /// a non-specific technology and existing level info; otherwise the method stops before the
        /// bonus switch and the dependent troop lookup. ShowNextBonus is true whenever the maximum
        /// level has not been reached.
        /// </summary>
        private void SetUpgradeData(UserReadContext context)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(context);
            bool inUpgrade = (so.Level > 0);
            UpgradeOrDevelopingLabel.Set(inUpgrade);
            TechnologyLevelInfo currentInfo = so.Type.TechnologyInfo.GetLevelInfo(so.Level);
            TechnologyLevelInfo nextInfo = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel);
            IsUpgrade.Set(inUpgrade && !IsSpecific && currentInfo != null);
            ShowNextBonus.Set(so.MaxLevel > so.Level);
            if (!IsUpgrade)
                return;
            switch (so.TypeId)
            {
                case (int)TechnologyTypeId.ChamberOfCommerce:
                    // Capacity shown is the static base caravan capacity plus the level's percent
                    // value. With a base of 1000 and a level value of 15, it shows 1015.
                    if (currentInfo != null && currentInfo.CaravanCapacityPercent.HasValue)
                        CurrentBonus.Set(StaticData.Current.CaravanCapacity + currentInfo.CaravanCapacityPercent.Value);
                    if (ShowNextBonus)
                    {
                        if (nextInfo != null && nextInfo.CaravanCapacityPercent.HasValue)
                            NextBonus.Set(StaticData.Current.CaravanCapacity + nextInfo.CaravanCapacityPercent.Value);
                    }
                    break;
                case (int)TechnologyTypeId.TransportService:
                    if (currentInfo != null && currentInfo.CaravanSpeed.HasValue)
                        CurrentBonus.SetWithFormat("{0}%", currentInfo.CaravanSpeed.Value + 100);
                    if (ShowNextBonus)
                    {
                        if (nextInfo != null && nextInfo.CaravanSpeed.HasValue)
                            NextBonus.SetWithFormat("{0}%", nextInfo.CaravanSpeed.Value + 100);
                    }
                    break;
                default:
                    if (currentInfo != null)
                    {
                        var troopsBonus = currentInfo.TroopsBonus;
                        // With no troop bonus, the next bonus is hidden and the break leaves the
                        // switch, so the dependent troop lookup below still runs.
                        if (currentInfo.TroopsBonus == null)
                        {
                            ShowNextBonus.Set(false);
                            break;
                        }

                        // Only the first entry of the troop bonus collection is shown.
                        CurrentBonus.SetWithFormat("{0}%",
                                                   troopsBonus != null
                                                       ? troopsBonus.First().Value
                                                       : 0);
                        if (ShowNextBonus)
                        {
                            var nextTroopsBonus = nextInfo.TroopsBonus;
                            NextBonus.SetWithFormat("{0}%",
                                                    nextTroopsBonus != null
                                                        ? nextTroopsBonus.First().Value
                                                        : 0);
                        }
                    }
                    break;
            }

            // Only the first dependent troop is displayed. ShowDepended is false when the static
            // data lists none at this level.
            var troops = StaticData.GetDependentTroops(so.Type, so.Level).ToList();
            if (troops.Count > 0)
            {
                DependedUnit.Set(troops[0]);
                ShowDepended.Set(true);
            }
            else
                ShowDepended.Set(false);
        }

        /// <summary>
        /// The requirement block is visible only when at least one missing object remains after
        /// filtering.
        /// </summary>
        private void SetRequiredObjects(SceneObject so)
        {
            RequiredObjects.Set(GetRequieredObjects(so));
            IsRequirementsBlockAvailable.Set(RequiredObjects.Count > 0);
        }

        /// <summary>
        /// Lists missing objects other than this technology's own drawing and black market pack
        /// items, since those are shown in the drawings block and the price instead. A null missing
        /// list yields nothing.
        /// </summary>
        private IEnumerable<RelatedObjItemContext.State> GetRequieredObjects(SceneObject so)
        {
            if (so.Buyable.MissingObjects == null) yield break;
            foreach (RequiredObject requiredObject in so.Buyable.MissingObjects)
            {
                if (StaticData.IsDrawingForTechnology(requiredObject.TypeId, so.TypeId)
                    || requiredObject.RequiredType == RequiredType.BlackMarketPackItem)
                {
                    continue;
                }
                yield return new RelatedObjItemContext.State {RequiredObject = requiredObject, ShowSeparator = false};
            }
        }


        /// <summary>
        /// The technology can be bought when requirements are satisfied, it is not at maximum level
        /// and no construction has started. Only then are experience, time, resources, boost and
        /// buy status filled. The labels depend on IsDeveloping, which SetDependedData sets earlier
        /// in a full refresh.
        /// </summary>
        private void SetPriceData(UserReadContext context)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(context);
            IsAvailable.Set(IsEmptyRequirments(so.Buyable.MissingObjects)
                            && !GetIsDeveloped(so)
                            && !so.ConstructionInfo.ConstructionStartTime.HasValue);

            if (IsAvailable)
            {
                // Experience and construction time come from the user's experience and
                // construction data for this object.
                SaleInfo.Experience.Set(context.Experience.GetPoints(so, true));
                SaleInfo.ConstructionSeconds.Set(
                    FormatHelper.GetDateTimeString(
                        context.ConstructionData.GetConstructionTime(so, 0, false),
                        DateFormatModes.Short, false, false, false, false));

                ExperienceString.SetLocalizedValue(
                            IsDeveloping ? "forms-techInfo-researchExperience" : "forms-techInfo-upgradeExperience");
                TimeString.SetLocalizedValue(IsDeveloping ? "forms-techInfo-researchTime" : "forms-techInfo-upgradeTime");
                SetResourcesData(context);
                SetBuyStatus(context);
            }
        }

        /// <summary>
        /// True for a null list. It is also true for a list whose every entry is a black market
        /// pack item with type id 100 or 101, so an empty list counts as satisfied too.
        /// </summary>
        private static bool IsEmptyRequirments(IEnumerable<RequiredObject> missingObjects)
        {
            return missingObjects == null ||
                   missingObjects.All(o => o.RequiredType == RequiredType.BlackMarketPackItem &&
                                           (o.TypeId == 100 ||
                                            o.TypeId == 101));
        }

        /// <summary>
        /// Runs only when there is a valid next level, above the current one and not beyond the
        /// maximum. It fills the next level's price, including the missing resources, then one
        /// black market pack entry per pack requirement, and then the boost data.
        /// </summary>
        private void SetResourcesData(UserReadContext user)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(user);
            if (so.NextLevel <= so.MaxLevel && so.NextLevel > so.Level)
            {
                var info = so.Type.SaleableInfo.GetLevelInfo(so.NextLevel);
                SaleInfo.Price.Set(info.Price, string.Empty, so.Buyable.MissingResources);
                SaleInfo.Price.ClearAdditional();

                if (info.RequiredObjects != null)
                {
                    foreach (var requiredObject in
                        info.RequiredObjects.Where(
                            o =>
                            o.RequiredType ==
                            RequiredType.BlackMarketPackItem))
                    {
                        // Each pack requirement is added with its count and whether the user's
                        // black market already holds enough of that pack type.
                        SaleInfo.Price.SetBlackMarketPack(
                            (BlackMarketPackType) requiredObject.TypeId, requiredObject.Count,
                            user.BlackMarket.HasPackItems((BlackMarketPackType) requiredObject.TypeId,
                                                          requiredObject.Count));
                    }
                }

                SetBoostData(user);
            }
        }

        /// <summary>
        /// Boost cost is the gold part of the instant boost price, truncated to an integer. A price
        /// under 0.01 counts as free. ForceBoost means not free and the user has no bought time
        /// boost items, which makes OnBoostClick buy directly instead of opening the boost form.
        /// </summary>
        private void SetBoostData(UserReadContext user)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(user);
            double btnPrice = user.Shop.GetInstantObjectBoostPrice(so).GoldMoney;
            BoostCost.Set((int)btnPrice);
            FreeBoost.Set(Math.Abs(btnPrice) < 0.01);
            ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user.BlackMarket.BoughtItems) && !FreeBoost);
            BoostText.SetLocalizedValue(FreeBoost ? "forms-techInfo-freeBoost" : "forms-techInfo-boost");
        }

        /// <summary>
        /// Upgrade is offered only when the buyable status is exactly CanBeBought.
        /// </summary>
        private void SetBuyStatus(UserReadContext context)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(context);
            IsUpgradable.Set(so.Buyable.Status == BuyableStatus.CanBeBought);
        }

        /// <summary>
        /// Drawing parts are shown only for an unresearched technology whose construction has not
        /// started and that has a linked drawing type. One DrawingContext is built per part, marked
        /// collected when the user's drawing has a positive count at that index. With 4 parts and 2
        /// collected, the count text is localized with 2 and 4.
        /// </summary>
        private void SetDrawingsData(UserReadContext user)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(user);
            if (so.Level != 0 || so.ConstructionInfo.ConstructionStartTime.HasValue)
            {
                IsDrawingsBlockAvailable.Set(false);
                return;
            }

            SceneObjectType type = StaticData.GetDrawingForTechnology(so.TypeId);
            if (type == null)
            {
                IsDrawingsBlockAvailable.Set(false);
                return;
            }
            IsDrawingsBlockAvailable.Set(!so.ConstructionInfo.ConstructionStartTime.HasValue);
            int count = type.DrawingInfo.PartsCount;
            SceneObject soDrawing = user.Drawings.GetDrawingForTechnology(so.TypeId);
            int currentcount = soDrawing != null ? soDrawing.DrawingInfo.PartsCollected : 0;
            DrawingsCount.SetLocalizedValue("forms-techInfo-drawingsCount", currentcount, count);
            var drawings = new List<DrawingContext>();
            for (int i = 0; i < count; i++)
            {
                var context = new DrawingContext();
                DrawingContext ctx = context.Set(so.Type,
                                                 soDrawing != null && soDrawing.DrawingInfo.DrawingParts[i] > 0,
                                                 i + 1);
                drawings.Add(ctx);
            }
            Drawings.Set(drawings);
            // The explanatory text switches when a drawing part is priced in black crystals.
            bool hasBlackCrystals = type.DrawingInfo.PricePerPart.BlackCrystals > 0;
            DrawingInfo.SetLocalizedValue(hasBlackCrystals
                                              ? "forms-TechInfoForm-descriptionContainer-blackCrystalDrawingInfo"
                                              : "forms-TechInfoForm-descriptionContainer-drawingInfo");
        }

        /// <summary>
        /// IsDeveloping is true at level 0. Only then, and only when the static data lists
        /// dependent objects, is the list of objects this technology unlocks filled and sorted. For
        /// the command center, only the first dependent object is kept.
        /// </summary>
        private void SetDependedData(UserReadContext user)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(user);
            IEnumerable<RequiredObject> depends = StaticData.GetDepenedRequireds(so.Type, true);
            // Reuses the enumerable when it is already a list, to avoid enumerating it twice.
            var dependedObjectsRequired = depends as List<RequiredObject> ?? depends.ToList();
            IsDeveloping.Set(so.Level == 0);
            if (!IsDeveloping || dependedObjectsRequired.Count <= 0)
                return;

            if (so.TypeId == (int)TechnologyTypeId.CommandCenter)
            {
                dependedObjectsRequired = new List<RequiredObject> { dependedObjectsRequired[0] };
            }

            DependedItems.Set(RequiredObjectsContext.GetRequiredObjList(dependedObjectsRequired, false));
            DependedItems.Sort(Sort);
        }

        /// <summary>
        /// Comparer for DependedItems: it returns 1 when a is a building, and otherwise -1 when b
        /// is a building. Troops are handled the same way after that. So buildings go after other
        /// items, and troops go after items that are neither buildings nor troops.
        /// </summary>
        private static int Sort(RelatedObjItemContext a, RelatedObjItemContext b)
        {
            if (a.Type.Value.IsBuilding)
                return 1;
            if (b.Type.Value.IsBuilding)
                return -1;
            if (a.Type.Value.IsTroop)
                return 1;
            if (b.Type.Value.IsTroop)
                return -1;
            return 0;
        }

        /// <summary>
        /// Public so progress can be updated alone. Progress visibility follows the in-progress
        /// flag. Start value and time are re-read only when that flag changes. The remaining
        /// duration is shown only once construction has started and at least one second is left.
        /// </summary>
        public void SetProgress(UserReadContext user)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(user);
            bool inProgress = so.ConstructionInfo.IsInProgress;
            ShowCancel.Set(user.Shop.GetCancelTimeLeft(so).HasValue);
            ProgressVisibility.Set(inProgress);
            if (_wasInProgress != inProgress)
            {
                ResetProgress(user);
                _wasInProgress = inProgress;
            }
            if (so.ConstructionInfo.ConstructionStartTime.HasValue
                && so.ConstructionInfo.LeftTime.HasValue
                && so.ConstructionInfo.LeftTime.Value.TotalSeconds >= 1)
            {
                ShowDuration.Set(true);
                DevelopTime.Set(FormatHelper.GetDateTimeString(so.ConstructionInfo.LeftTime.Value, DateFormatModes.Short,
                                                               true, false, false, false));
            }
            else
            {
                ShowDuration.Set(false);
            }
        }

        /// <summary>
        /// Snapshots progress for the form. For example, a progress of 40 and 90 seconds left give
        /// StartValue 0.4 and LeftTime 90. Without both values, StartValue is 0 and LeftTime is
        /// positive infinity.
        /// </summary>
        private void ResetProgress(UserReadContext user)
        {
            SceneObject so = CurrentState.SceneObjectRef.Get(user);
            if (so.ConstructionInfo.LeftTime.HasValue && so.ConstructionInfo.Progress.HasValue)
            {
                StartValue.Set(so.ConstructionInfo.Progress.Value/100f);
                LeftTime.Set((float) so.ConstructionInfo.LeftTime.Value.TotalSeconds);
            }
            else
            {
                StartValue.Set(0);
                LeftTime.Set(Single.PositiveInfinity);
            }
        }

        /// <summary>
        /// Returns true only when nothing blocks the purchase. Otherwise it shows a popup, message
        /// box or mini bank for the first blocking reason found, checked in this order: a missing
        /// black market pack item, then the status values, and returns false.
        /// </summary>
        private bool CheckConstructionAvailability(SceneObject so)
        {
            if (so.Buyable.MissingObjects != null)
            {
                var missingBlackMarketPackItem =
                    so.Buyable.MissingObjects.FirstOrDefault(o => o.RequiredType == RequiredType.BlackMarketPackItem);
                if (missingBlackMarketPackItem != null)
                {
                    string upgradeHeaderKey = "forms-blackMarketItems_technologyUpgradeHeader";
                    const int discountedItemId = 101;
                    // Pack type 101 switches the popup header to the higher-level upgrade variant.
                    if (missingBlackMarketPackItem.TypeId == discountedItemId)
                    {
                        upgradeHeaderKey = "forms-blackMarketItems_technologyHigherLevelUpgradeHeader";
                    }
                    string desc =
                        Localizer.Instance.Localize("forms-formRequirement_technologyUpgrade_description",
                                                    Localizer.Instance.Localize(upgradeHeaderKey));
                    // The count to buy is the required count minus the packs the user already
                    // holds. A requirement of 3 with 1 owned gives 2.
                    int missingItemCount;
                    using (UserReadContext user = AppModel.ReadUserOrUseCurrent())
                    {
                        //in this case we need to buy items, not get one which already exist.
                        missingItemCount = missingBlackMarketPackItem.Count - user.BlackMarket.GetPackItemsCount(
                            (BlackMarketPackType) missingBlackMarketPackItem.TypeId);
                    }
                    // The confirmation popup asks for no regular resources, only the missing pack
                    // items, with the localized requirement text applied.
                    AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                                             PurchaseConfirmationContext.State.MakeMissingResources(
                                                 new Resources(),
                                                 (BlackMarketPackType) missingBlackMarketPackItem.TypeId,
                                                 missingItemCount,
                                                 0,
                                                 null, null)
                                                                        .ApplyText(desc, null));
                    return false;
                }
            }

            if (so.Buyable.Status == BuyableStatus.ObjectsOfSameGroupInProgress)
            {
                AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup,
                                         new ConstructionAvailabilityContext.State
                                         {
                                             CurrentSceneObjectRef = CurrentState.SceneObjectRef
                                         });
                return false;
            }

            if (so.Buyable.Status == BuyableStatus.LowUserLevel)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("controls-upgradeObjectControll-warning-LowUserLevel"));
                return false;
            }

            if (so.Buyable.Status == BuyableStatus.ObjectsLimitReached)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize(
                        "controls-upgradeObjectControll-warning-TechnologyHasAlreadyBeenResearched"));
                return false;
            }

            if (so.Buyable.Status == BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize(
                        "controls-upgradeObjectControll-warning-ExistingObjectsOfSameTypeShouldHaveMaxLevel"));
                return false;
            }

            if (so.Buyable.Status == BuyableStatus.ObjectsLimitReached)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("controls-upgradeObjectControll-warning-ObjectsLimitReached"));
                return false;
            }

            // Not enough resources opens the mini bank for exactly the missing amounts, under the
            // building upgrade pack type.
            if (so.Buyable.Status == BuyableStatus.NotEnoughResources)
            {
                MiniBankHelper.Open(so.Buyable.MissingResources, BlackMarketPackType.UpgradeBuilding);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The availability check runs inside a read context. The buy command is executed only
        /// after that context is disposed, and only when the check passed.
        /// </summary>
        public void OnBuyClick()
        {
            using (UserReadContext user = AppModel.ReadUser())
            {
                var availableForConstructionStart = CheckConstructionAvailability(CurrentState.SceneObjectRef.Get(user));

                if (!availableForConstructionStart)
                {
                    return;
                }
            }

            new BuyTechnologyCmd(CurrentState.SceneObjectRef).Execute();
        }

        /// <summary>
        /// Three paths. A free boost runs the boost command directly, guarded against re-entry.
        /// ForceBoost checks the user's funds through the mini bank and then asks for purchase
        /// confirmation, with the command's Execute as the confirmed action. Otherwise the boost
        /// form opens for this technology.
        /// </summary>
        public void OnBoostClick()
        {
            if (FreeBoost)
            {
                if (_isBoostProcessInProgress)
                    return;
                _isBoostProcessInProgress = true;

                new BuyTechnologyBoostCmd(CurrentState.SceneObjectRef)
                    .IfCancelledOrError(cmd =>
                                            {
                                                _isBoostProcessInProgress = false;
                                            })
                    .IfFinished(cmd =>
                                      {
                                          _isBoostProcessInProgress = false;
                                      })
                    .Execute();
            }
            else if (ForceBoost.Value)
            {
                using (UserReadContext user = AppModel.ReadUser())
                {
                    // The price is read again at click time rather than taken from BoostCost,
                    // which holds only the truncated gold amount.
                    Resources resources = user.Shop.GetInstantObjectBoostPrice(CurrentState.SceneObjectRef.Get(user));
                    // When the mini bank check fails, no confirmation popup is shown.
                    var resultBank = MiniBankHelper.CheckAndOpen(resources);
                    if (!resultBank)
                    {
                        return;
                    }

                    AppViewModel.Popups.Open(PopupType.PurchaseConfirmationPopup,
                                             PurchaseConfirmationContext.State.MakePurchaseConfirmation(resources,
                                                                                                        new BuyTechnologyBoostCmd
                                                                                                            (
                                                                                                            CurrentState.
                                                                                                                SceneObjectRef)
                                                                                                            .Execute));
                }
            }
            else
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(CurrentState.SceneObjectRef));
        }

        /// <summary>
        /// Marks the form dirty both when cancelling starts and when it is cancelled or fails, so
        /// the shown state is rebuilt in both cases.
        /// </summary>
        public void OnCancelClick()
        {
            new CancelBuyCmd(CurrentState.SceneObjectRef)
                .IfCancelledOrError(cmd => MarkAsDirty())
                .IfStarting(cmd => MarkAsDirty())
                .Execute();
        }
    }
}
