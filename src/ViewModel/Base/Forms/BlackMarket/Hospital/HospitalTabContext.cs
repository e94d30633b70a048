/*
 * Drives the hospital tab of the black market. It gathers the player's regular and free troop
 * losses into one list of row contexts, tracks how many of each unit the player selected, totals
 * the discounted price and sends the resurrection purchase. Subscribe hooks loss changes and
 * normalization: Refresh rebuilds the rows, while normalization only updates the countdown and
 * reloads losses once the tracked expiry passes. Rows report selections through
 * SetLossesForResurrection, which stores them in two dictionaries that OnRessurectLosses turns
 * into commands. Set chooses hospital mode, which adds free losses and group headers.
 */
namespace Assets.ViewModel.Base.Forms.BlackMarket.Hospital {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Model.Base;
    using Assets.Model.Base.Common.Localization;
    using Assets.Model.Base.Gameplay;
    using Assets.Model.Base.Gameplay.Common;
    using Assets.Model.Base.Gameplay.Quests;
    using Assets.Model.Base.Gameplay.Shop.BlackMarket.Commands;
    using Assets.Model.Base.Gameplay.Static;
    using Assets.Model.Base.Gameplay.Troops;
    using Assets.ViewModel.Base.Common.Contextes.Core;
    using Assets.ViewModel.Base.Common.Contextes.Tabs;
    using Assets.ViewModel.Base.Common.Misc;
    using Assets.ViewModel.Base.Popups;

    public class HospitalTabContext : ConstantTabContext<Categories> {
        public readonly Collection<HospitalListItemContext> HospitalItems = new Collection<HospitalListItemContext>();
        public readonly BoolProperty HospitalEmpty = new BoolProperty();
        public readonly BoolProperty ShowTimer = new BoolProperty();
        public readonly BoolProperty ShowResurrectionPrice = new BoolProperty();
        public readonly BoolProperty HasFreeLosses = new BoolProperty();
        public readonly StringProperty InfoText = new StringProperty();
        public readonly StringProperty TimerInfo = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly StringProperty SapphireAmount = new StringProperty();
        public readonly DoubleProperty SapphireAmountTotal = new DoubleProperty();
        public readonly StringProperty NoLossesText = new StringProperty();
        public readonly StringProperty Discount = new StringProperty();
        /// <summary>
        /// Selections are keyed by troop type id. They are split so that a type appearing in both
        /// the free and the paid group keeps two separate entries.
        /// </summary>
        private readonly Dictionary<int, HospitalTroopParams> _regularLosses = new Dictionary<int, HospitalTroopParams>();
        private readonly Dictionary<int, HospitalTroopParams> _freeLosses = new Dictionary<int, HospitalTroopParams>();
        /// <summary>
        /// Discounted gold total of the regular selection, handed to the purchase confirmation
        /// popup.
        /// </summary>
        private readonly Resources _resurrectionCost = new Resources();

        /// <summary>
        /// Expiry of the oldest loss found by LoadLosses, used as the countdown target.
        /// </summary>
        private DateTime _mostFarExripationDate;
        private DateTime _mostOldLossDate;

        private bool _isHospital;
        private double _freeAttackResurrectionPercent;
        private double _freeDefResurrectionPercent;
        private double _regularResurrectionDiscount;

        public HospitalTabContext() {
        }

        /// <summary>
        /// Hospital mode includes free losses, row headers and the free-percentage empty text.
        /// Otherwise only regular losses are listed.
        /// </summary>
        public void Set(bool isHospital) {
            _isHospital = isHospital;
        }

        public override Categories Data {
            get { return Categories.Hospital; }
        }

        /// <summary>
        /// Both dates start at the current server time.
        /// </summary>
        protected override void Initialize(UserReadContext user) {
            _mostFarExripationDate = AppModel.ServerTime.UtcNow;
            _mostOldLossDate = AppModel.ServerTime.UtcNow;
        }

        protected override void Subscribe(UserReadContext user) {
            this.Subscriber.Enable(user.Troops.OnLossesChanged);
            this.Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadContext user) {
            SetRessurectionTime(user);
        }

        /// <summary>
        /// Rebuilding the rows discards old selections, so both selection dictionaries are cleared
        /// first. The regular discount comes from an active resurrection discount event when one
        /// exists, and from static data otherwise.
        /// </summary>
        protected override void Refresh(UserReadContext user) {
            _regularLosses.Clear();
            _freeLosses.Clear();
            Assets.Model.Base.Gameplay.Quests.Discount quest = user.GlobalEvents.StaticDiscounts.Get(StaticDiscountTypeId.Resurrection);
            _regularResurrectionDiscount = quest == null ? StaticData.Current.ResurrectionData.StaticDiscount : quest.Value;
            _freeAttackResurrectionPercent = user.Troops.GetFreeRessurectionPercent(true);
            _freeDefResurrectionPercent = user.Troops.GetFreeRessurectionPercent(false);
            this.NoLossesText.Set(_isHospital
                                      ? this.GetNoLosesText(_freeAttackResurrectionPercent, _freeDefResurrectionPercent, StaticData.Current.ResurrectionData.LossesResurrectionPercents)
                                      : Localizer.Instance.Localize("forms-blackMarket-hospitalEmpty", _regularResurrectionDiscount));
            this.Discount.Set(_regularResurrectionDiscount);
            this.LoadLosses(user);
            this.SetRessurectionTime(user);
        }

        /// <summary>
        /// When the countdown target has passed, losses are reloaded to pick up the next oldest
        /// entry, and the timer texts are left as they were. Otherwise the remaining time is
        /// formatted in full.
        /// </summary>
        private void SetRessurectionTime(UserReadContext user) {
            var difference = this._mostFarExripationDate - user.Normalization.Time;
            if (difference.TotalSeconds <= 0) {
                LoadLosses(user);
                return;
            }
            this.InfoText.SetLocalizedValue("forms-blackMarket-hospitalInfo");
            this.TimerInfo.SetLocalizedValue("form-blackMarket-hospitalResurrectionAvailable");
            this.Time.Set(FormatHelper.GetDateTimeString(difference, DateFormatModes.Full));
        }

        private string GetNoLosesText(double attackPercent, double defPercent, int losesResurectionPercent) {
            var isEqualAttackAndDef = Math.Abs(attackPercent - defPercent) <= double.Epsilon;
            return isEqualAttackAndDef ? Localizer.Instance.Localize("forms-hospitalForm-noLosses", attackPercent, losesResurectionPercent)
                                       : Localizer.Instance.Localize("forms-hospitalForm-noLoses-forDifferentAttackAndDef", attackPercent, defPercent, losesResurectionPercent);
        }

        /// <summary>
        /// Only losses dated before the current server time can move the oldest date. Each one that
        /// does also sets the countdown target to its own expiry, so the target ends as the expiry
        /// of the oldest loss across both lists. If none qualifies, the previous target is kept.
        /// Free losses are read only in hospital mode.
        /// </summary>
        private void LoadLosses(UserReadContext user) {
            var losses = new Troops();
            var freeLoses = new Troops();
            _mostOldLossDate = AppModel.ServerTime.UtcNow;
            List<TroopsLosses> fLosses = user.Troops.FreeLosses;

            if (user.Troops.Losses != null) {
                foreach (var t in user.Troops.Losses) {
                    if (t.LossesDate < _mostOldLossDate) {
                        _mostOldLossDate = t.LossesDate;
                        this._mostFarExripationDate = t.ExpirationDate;
                    }
                    losses.AddTroops(t.Losses);
                }
            }
            if (fLosses != null && _isHospital) {
                foreach (var t in fLosses) {
                    if (t.LossesDate < _mostOldLossDate) {
                        _mostOldLossDate = t.LossesDate;
                        this._mostFarExripationDate = t.ExpirationDate;
                    }
                    freeLoses.AddTroops(t.Losses);
                }
            }

            // first is true only for the first row built in each group, which gives each group one
            // header in hospital mode. Free rows get no discount and carry the free percentages.
            var first = _isHospital;
            var freeItems = new List<HospitalListItemContext>();
            if (freeLoses.CountByType.Count != 0) {
                freeItems = freeLoses.CountByType.Select(h => {
                    var item = new HospitalListItemContext();
                    item.Set(user, h, first, true, 0, _freeAttackResurrectionPercent, _freeDefResurrectionPercent);
                    first = false;
                    item.SelectedQuantityChanged += SetLossesForResurrection;
                    return item;
                }).ToList();
            }

            // Reset before the regular rows. freeItems was already materialized by ToList, so its
            // lambda no longer reads first. The regular rows are only built when the concatenation
            // is enumerated.
            first = _isHospital;
            var items = losses.CountByType.Select(h => {
                var item = new HospitalListItemContext();
                item.Set(user, h, first, false, _regularResurrectionDiscount);
                first = false;
                item.SelectedQuantityChanged += SetLossesForResurrection;
                return item;
            });

            // Free rows come before regular rows in the list.
            HasFreeLosses.Set(_isHospital && freeItems.Count != 0);
            this.HospitalItems.Set(freeItems.Concat(items));
            this.HospitalEmpty.Set(this.HospitalItems.Count == 0);
            this.ShowTimer.Set(!this.HospitalEmpty.Value);
        }

        /// <summary>
        /// Each call replaces the stored entry for that id. Only regular selections are priced. For
        /// example, 3 units at 10 and 1 at 5 give a total of 35, and a 20 percent discount makes 28
        /// after rounding away from zero. SapphireAmountTotal shows the undiscounted sum.
        /// </summary>
        private void SetLossesForResurrection(int id, HospitalTroopParams param) {
            if (param.Free) {
                _freeLosses[id] = param;
            } else {
                _regularLosses[id] = param;
            }

            double total = 0;
            foreach (var item in _regularLosses) {
                total += item.Value.Count * item.Value.InitialPrice;
            }
            // A zero or negative discount is treated as no discount.
            var disc = _regularResurrectionDiscount > 0 ? _regularResurrectionDiscount / 100 : 0;
            this._resurrectionCost.GoldMoney = Math.Round(total * (1 - disc), MidpointRounding.AwayFromZero);
            this.ShowResurrectionPrice.Set((total > double.Epsilon));
            this.SapphireAmountTotal.Set(total);
            this.SapphireAmount.Set(_resurrectionCost.GoldMoney);
        }

        /// <summary>
        /// Merges both dictionaries, splitting entries by their Free flag, and shows an alert when
        /// nothing was collected.
        /// </summary>
        public void OnRessurectLosses() {
            var regularResurrection = new Troops();
            var freeResurrection = new Troops();
            foreach (var item in _regularLosses.Concat(_freeLosses)) {
                if (item.Value.Free) {
                    freeResurrection.AddTroops(item.Key, item.Value.Count);
                }
                else {
                    regularResurrection.AddTroops(item.Key, item.Value.Count);
                }
            }
            if (freeResurrection.CountByType.Count== 0 && regularResurrection.CountByType.Count==0) {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-hospital-noSelectedTroopsAlert"), DialogResult.Ok);
                return;
            }
            // Free resurrection needs no payment and is sent directly when nothing paid is
            // selected. Otherwise it runs inside the purchase confirmation callback right after
            // the paid command, so it is sent only when that callback runs.
            var resurectUnits = new Action(
                () => {
                    if (freeResurrection.CountByType.Count > 0) {
                        var cmd = new BuyFreeResurrectionCmd(freeResurrection);
                        cmd.BlockUi().Execute();
                    }
                });
            if (regularResurrection.CountByType.Count > 0) {
                AppViewModel.Alerts.Open(
                    PopupType.PurchaseConfirmationPopup,
                    PurchaseConfirmationContext.State.MakePurchaseConfirmation(
                        this._resurrectionCost,
                        () => {
                            var cmd = new BuyResurrectionCmd(regularResurrection);
                            cmd.BlockUi().Execute();
                            resurectUnits();
                        }));
            }
            else {
                resurectUnits();
            }
        }
    }
}
