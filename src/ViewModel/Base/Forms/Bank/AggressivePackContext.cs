using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Model.Base;
using Assets.Model.Base.Common;
using Assets.Model.Base.Common.Localization;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Bluelight.Data;
using Assets.Model.Base.Gameplay.Quests.Data;
using Assets.Model.Base.Gameplay.Static;
using Assets.Model.Base.Gameplay.Static.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Localization;
using Assets.ViewModel.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Navigation;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Base.Controls.TrophyItems;
using Assets.ViewModel.Base.Forms.AggressivePackItems;
using Assets.ViewModel.Base.Forms.Questinfo;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.ViewModel.Base.Popups;
using Assets.Dependencies.Logging;

namespace Assets.ViewModel.Base.Forms.Bank
{
    public class AggressivePackContext : RefreshableContext
    {
        private const string UsdFormat = "{0} USD";
        private Action _expirationCallback;
        private UserRef<QuestState> _state;
        private DateTime? _deadLine;
        private Model.Base.Gameplay.Payments.IapProduct _currentProduct;
        private Model.Base.Gameplay.Quests.Data.QuestDepositDiscount _discount;
        private bool _switchItemValues;

        public readonly BoolProperty BlueLightActive = new BoolProperty();
        public readonly BoolProperty ShowChestIcon = new BoolProperty();
        public readonly BoolProperty ShowExtraAmount = new BoolProperty();
        public readonly BoolProperty ShowContent = new BoolProperty();
        public readonly BoolProperty ShowTotalSapphiresValues = new BoolProperty();
        public readonly BoolProperty ShowTotalTroopsValues = new BoolProperty();
        public readonly BoolProperty ShowAttack = new BoolProperty();
        public readonly BoolProperty ShowDefense = new BoolProperty();

        public readonly IntProperty DiscountAttempts = new IntProperty();
        public readonly IntProperty PackIndex = new IntProperty();

        public readonly StringProperty BlueLightPoints = new StringProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty ExtraPercents = new StringProperty();
        public readonly StringProperty Price = new StringProperty();
        public readonly StringProperty OldPrice = new StringProperty();
        public readonly StringProperty SipphireAmount = new StringProperty();
        public readonly StringProperty ExtraSipphireAmount = new StringProperty();
        public readonly StringProperty RandomHsvBorderIndex = new StringProperty();
        public readonly StringProperty RandomHsvBackgroundIndex = new StringProperty();
        public readonly StringProperty Color = new StringProperty();
        public readonly StringProperty TotalSapphires = new StringProperty();
        public readonly StringProperty TotalAttack = new StringProperty();
        public readonly StringProperty TotalDefence = new StringProperty();
        public readonly StringProperty SalePercentage = new StringProperty();

        public readonly ContextList<TrophyItemRegularContext> Items = new ContextList<TrophyItemRegularContext>();

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Set(UserReadContext user, UserRef<QuestState> state, bool switchTrophyItemValues, Action callback,
            Model.Base.Gameplay.Quests.Data.QuestDepositDiscount discount = null, bool refreshContext = false, bool createdAsSpecialOffer = false)
        {
            _state = state;
            _switchItemValues = switchTrophyItemValues;
            _expirationCallback = callback;
            _discount = discount;
            ShowChestIcon.Set(createdAsSpecialOffer);
            if (refreshContext)
            {
                MarkAsDirty();
            }
        }

        protected override void Subscribe(UserReadContext user)
        {
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable(user.Quests.StatesChanged);
        }

        protected override void Refresh(UserReadContext user)
        {
            if (_state.IsNull)
            {
                return;
            }

            double goldForSale = 0;
            var state = _state.Get(user);
            var quest = user.Quests[state.QuestId];
            var trophies = user.Quests.GetBonuses(quest, state);
            _deadLine = quest.CategoryId != Model.Base.Gameplay.Quests.Data.QuestCategoryId.FirstDeposit
                ? state.TimeDeadline : state.FirstDepositDeadline;
            Title.Set(quest.Name);
            var discount = _discount ?? AppModel.Payments.GetDiscountPackByOs(quest.DepositDiscounts);
            if (discount == null)
            {
                return;
            }
            _currentProduct = AppModel.Payments.Products?.FirstOrDefault(p => string.Compare(p.ProductId, discount.ProductId, StringComparison.OrdinalIgnoreCase) == 0);
            if (_currentProduct == null)
            {
                Log.ErrorFormat("There is no bank product with id: {0}", discount.ProductId);
                return;
            }
            if (trophies != null)
            {
                var items = TrophiesHelper.GetTrophyItemContexts(user, trophies, new TrophiesHelper.MakerParams { ExcludeBonusCrystals = true }).Reverse().ToList();
                if (trophies.Resources != null && trophies.Resources.GoldMoney > 0)
                {
                    goldForSale = trophies.Resources.GoldMoney;
                }
                if (trophies.Weights != null)
                {
                    items.Sort(new AggressivePackHelper.TrophyWeightsComparer());
                }
                if (_switchItemValues)
                {
                    Items.GetSetter(items).Set<TrophyAggressivePackContext>(user);
                }
                else
                {
                    Items.Set(user, items);
                }

                SetTroopsValues(user, trophies);
                ShowTotalSapphiresValues.Set(AppModel.Settings.Features.AggressivePacks.ShowInTotal);
            }
            ShowContent.Set(Items.Count > 0);
            string borderHsv = string.Empty;
            string backgroundHsv = string.Empty;
            if (StaticData.Current.QuestData.AggressivePacksColors != null)
            {
                var selectedIndex = state.ColorIndex >= StaticData.Current.QuestData.AggressivePacksColors.Count ? 0 : state.ColorIndex;
                ColorData colorData = StaticData.Current.QuestData.AggressivePacksColors[selectedIndex];
                if (!string.IsNullOrEmpty(colorData.Rgb))
                {
                    Color.Set(colorData.Rgb);
                }
                if (colorData.Hsv != null)
                {
                    borderHsv = colorData.Hsv[0].H + " " + colorData.Hsv[0].S + " " + colorData.Hsv[0].V;
                    if (colorData.Hsv.Count > 1)
                    {
                        backgroundHsv = colorData.Hsv[1].H + " " + colorData.Hsv[1].S + " " + colorData.Hsv[1].V;
                    }
                    else
                    {
                        backgroundHsv = borderHsv;
                    }
                }
            }
            RandomHsvBorderIndex.Set(borderHsv);
            RandomHsvBackgroundIndex.Set(backgroundHsv);

            Price.Set(string.IsNullOrEmpty(_currentProduct.Price) ? string.Format(UsdFormat, _currentProduct.Amount) : _currentProduct.Price);

            if (ShowContent.Value)
            {
                PackIndex.Set(trophies != null && trophies.ConstructionWorkers <= 0 ? 0 : 1);
            }
            SipphireAmount.Set(discount.GoldMoney + goldForSale);
            ShowExtraAmount.Set(!string.IsNullOrEmpty(ExtraSipphireAmount.Value));
            double discPercent = Math.Round((discount.AmountOld - discount.AmountNew) / discount.AmountOld * 100);
            var calculatedSaleDiscount =  Math.Round(discPercent / 5) * 5;
            SalePercentage.Set(String.Concat(calculatedSaleDiscount,"%"));

            ExtraPercents.Set(!ShowContent.Value ? Localizer.Instance.Localize("controls-discountSpecialOffer-sale") + " " + calculatedSaleDiscount + "%" : Localizer.Instance.Localize("forms-bankForm-aggressivePackExtraPercents", quest.BonusPercents));
            double goldForme;
            if (_discount != null)
            {
                var discountedGold = discount.GoldMoney * discPercent / 100;
                goldForme = Math.Round(discountedGold + discountedGold * quest.BonusPercents / 100);
            }
            else
            {
                goldForme = Math.Round(discount.GoldMoney + discount.GoldMoney * quest.BonusPercents / 100);
            }
            SetOldPrice(discount);
            TotalSapphires.SetLocalizedValue("controls-aggressivePack-totalValueInSapphires", goldForme);
            BluelightState activeBl = user.Bluelight.GetActive();
            BlueLightActive.Set(activeBl != null);
            if (activeBl != null)
            {
                BlueLightPoints.Set(Localizer.Instance.Localize("controls-bluelight-coins", user.Bluelight.GetPointByPrice(_currentProduct.Amount)));
            }
            var gift = user.GlobalEvents.GiftDiscount;
            if (gift == null)
            {
                return;
            }
            int left = 0;
            if (user.Quests.DiscountData != null && user.Quests.DiscountData.DiscountsLeftByPrototypeId != null)
            {
                user.Quests.DiscountData.DiscountsLeftByPrototypeId.TryGetValue(gift.PrototypeId, out left);
            }
            DiscountAttempts.Set(left);
        }

        private void SetOldPrice(Model.Base.Gameplay.Quests.Data.QuestDepositDiscount discount)
        {
            if (!string.IsNullOrEmpty(_currentProduct.Price))
            {
                Log.InfoFormat("<UNITY> NEW PRODUCT PRICE FROM STORE -> {0} = {1}", _currentProduct.Price, _currentProduct.Amount);
                Price.Set(_currentProduct.Price);
                var currentProduct = AppModel.Payments.Products.FirstOrDefault(p => !p.IsHidden && p.ProductId != _currentProduct.ProductId && Math.Abs(p.Amount - discount.AmountOld) < 1);
                if (currentProduct != null && !string.IsNullOrEmpty(currentProduct.Price))
                {
                    Log.InfoFormat("<UNITY> OLD PRODUCT PRICE FROM STORE -> {0} = {1}", currentProduct.Price, currentProduct.Amount);
                    OldPrice.Set(currentProduct.Price);
                }
                else
                {
                    Log.InfoFormat("<UNITY> NO OLD PRODUCT FOR DISCOUNT: AmountNew = {0}, AmountOld = {1}, ProductId = {2}", discount.AmountNew, discount.AmountOld, discount.ProductId);
                    OldPrice.Set(TryFormedOldPrice(discount));
                }
            }
            else
            {
                Log.InfoFormat("<UNITY> DISCOUNT AMOUNT -> {0} = {1}", discount.AmountNew, discount.AmountOld);
                Price.Set(string.Format(UsdFormat, discount.AmountNew));
                OldPrice.Set(string.Format(UsdFormat, discount.AmountOld));
            }
        }

        protected override void RefreshOnNormalized(UserReadContext user)
        {
            if (!_deadLine.HasValue)
            {
                return;
            }
            var difference = _deadLine.Value - AppModel.ServerTime.UtcNow;
            if (difference.Seconds >= 0)
            {
                Time.Set(FormatHelper.GetDateTimeString(difference, DateFormatModes.ThreeValues));
            }
            else
            {
                Subscriber.DisableOnNormalized();
                if (_expirationCallback != null) { _expirationCallback(); }
            }
        }

        private void SetTroopsValues(UserReadContext user, QuestBonuses bonuses)
        {
            if (bonuses == null)
            {
                return;
            }

            double attack = 0;
            double defense = 0;
            var includeTroops = bonuses.Troops != null && AppModel.Settings.Features.AggressivePacks.ShowInTotal;
            ShowTotalTroopsValues.Set(includeTroops);
            if (includeTroops)
            {
                CalculateTroopsPower(user, bonuses.Troops.CountByType, out attack, out defense);
                TotalAttack.Set(attack);
                TotalDefence.Set(defense);
            }
            ShowAttack.Set(attack > double.Epsilon);
            ShowDefense.Set(defense > double.Epsilon);


        }

        private void CalculateTroopsPower(UserReadContext user, Dictionary<int, long> troops, out double attack, out double defense)
        {
            attack = 0;
            defense = 0;
            foreach (var id in troops.Keys)
            {
                var type = StaticData.GetObjectType(id);
                if (type.TroopsInfo.KindId == Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Attacking)
                {
                    attack += user.Troops.GetAttackPower(type) * troops[id];
                }
                if (type.TroopsInfo.KindId == Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Defensive || type.TroopsInfo.KindId == Model.Base.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.Recon)
                {
                    defense += user.Troops.GetDefenderPower(type) * troops[id];
                }
            }
            attack = Math.Round(attack);
            defense = Math.Round(defense);
        }

        private string TryFormedOldPrice(Model.Base.Gameplay.Quests.Data.QuestDepositDiscount discount)
        {
            Log.InfoFormat("TRY FORMED OLD PRODUCT FOR PRODUCT PRICE -> {0} = {1}", _currentProduct.Price, _currentProduct.Amount);
            if (string.IsNullOrEmpty(_currentProduct.Price) || _currentProduct.Price.Length < 3)
            {
                return string.Format(UsdFormat, discount.AmountOld);
            }            
            string currencyCode = _currentProduct.Price.Substring(_currentProduct.Price.Length - 3);
            var oldPrice = _currentProduct.Price.Replace(currencyCode, string.Empty).Trim();
            double parsedAmount;
            if (!double.TryParse(oldPrice, out parsedAmount))
            {
                return string.Format(UsdFormat, discount.AmountOld);
            }           
            double discPercent = Math.Round((discount.AmountOld - discount.AmountNew) / discount.AmountOld * 100);
            var calculatedSaleDiscount = Math.Round(discPercent / 5) * 5;            
            var oldValue = parsedAmount / ( 1 - (calculatedSaleDiscount / 100));
            return string.Format("{0:F2} {1}", oldValue, currencyCode);
        }

        public void OnGetPack()
        {
            if (_currentProduct == null)
            {
                return;
            }
            if (!AppModel.Payments.CanMakePurchases())
            {
                AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContext.State
                {
                    Message = Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"),
                    Caption = null,
                    ErrorData = null,
                    ErrorMessageType = ErrorType.Logic,
                    Buttons = ErrorDialogResult.Continue | ErrorDialogResult.Support,
                    OnDialogResult = result =>
                    {
                        if (result == ErrorDialogResult.Support)
                        {
                            AppViewModel.KayakoSupport.OpenSupportForm();
                        }
                    },
                    TimeoutMs = 0,
                });
                return;
            }
            AppModel.Payments.PurchaseItem(_currentProduct);
        }

        public void OnShowMore()
        {
            AppViewModel.Forms.Open(FormType.AggressivePackItemsForm, new AggressivePackFormContext.State
            {
                ShowBackButton = true,
                QuestStateRef = _state,
                Discount = _discount,
                CreatedAsSpecialOffer = ShowChestIcon.Value
            });
        }
    }
}
