/*
 * Computes the discount banner for whichever black-market tab is targeted, along with flags and
 * percentage texts for each discount kind. Refresh walks every StaticDiscountTypeId and clears the
 * flags for kinds the user lacks. For kinds the user has, it sets that kind's flag and value. Only
 * the kind matching the target tab sets HasDiscount, PromoText and the tracked discount.
 * ProcessTimer then counts that discount down on every normalization and raises Expired once it
 * runs out.
 */
using System;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Quests;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;

namespace Assets.ViewModel.Base.Forms.BlackMarket {
	/// <summary>
	/// Скидка в блэк маркете
	/// </summary>
	public class BlackMarketDiscountContext : RefreshableContext {
		public event Action Expired;

		/// <summary>
		/// Example: a level 12 user gets the troops discount flag and value; from level 18 the
		/// legendary troops flag is also set, but only on the Troops tab.
		/// </summary>
		private const int UserLevelLimitTroops = 12;
        private const int UserLevelLimitTroopsLegendary = 18;  

		#region Properties

		public readonly BoolProperty HasDiscount = new BoolProperty();
		public readonly BoolProperty HasBoostersDiscount = new BoolProperty();
		public readonly BoolProperty HasResurrectionDiscount = new BoolProperty();
		public readonly BoolProperty HasTroopsDiscount = new BoolProperty();
	    public readonly BoolProperty HasLegendaryTroopsDiscount = new BoolProperty();

		public readonly StringProperty BoostersDiscountValue = new StringProperty();
		public readonly StringProperty TroopsDiscountValue = new StringProperty();
		public readonly StringProperty ResurrectionDiscountValue = new StringProperty();

		public readonly StringProperty PromoText = new StringProperty();
		public readonly StringProperty Timer = new StringProperty();

		#endregion

		/// <summary>
		/// Set by SetTargetForDiscount; until then it holds Tab.Items, the first enum value.
		/// </summary>
		BlackMarketContext.Tab _targetTab;

		public void SetTargetForDiscount(BlackMarketContext.Tab targetTab)
		{
			HasDiscount.Set(false);
			_targetTab = targetTab;
			MarkAsDirty();
		}

		/// <summary>
		/// The discount behind the banner and the timer; it is set only for the kind that matches
		/// the target tab.
		/// </summary>
		Discount _event;

		#region Event handlers

		protected override void Subscribe(UserReadContext user) {
			Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadContext user) {
			
			HasDiscount.Set(false);
			// Below level 5 only HasDiscount is cleared; the other flags and _event keep their
			// earlier values and the timer is not processed.
			if (user.Experience.Level < 5)
				return;
			_event = null;

			// Iterates every enum value, None included; None has no case in either switch.
			foreach (var id in Enum.GetValues(typeof(StaticDiscountTypeId)).Cast<StaticDiscountTypeId>().ToList()) {
				var discount = user.GlobalEvents.StaticDiscounts.Get(id);
				if (discount==null){
					switch (id)
					{
						case StaticDiscountTypeId.None:
							break;
						case StaticDiscountTypeId.BlackMarket:
							HasTroopsDiscount.Set(false);
					        HasLegendaryTroopsDiscount.Set(false);
							break;
						case StaticDiscountTypeId.Boosters:
							HasBoostersDiscount.Set(false);
							break;
						case StaticDiscountTypeId.Resurrection:
							HasResurrectionDiscount.Set(false);
							break;
					}
					continue;
				}
				switch (id) {
					case StaticDiscountTypeId.BlackMarket: {
						// Below level 12 a present troops discount changes no flag or value.
						if(user.Experience.Level < UserLevelLimitTroops)
                            break;
					    HasTroopsDiscount.Set(true);
                        TroopsDiscountValue.Set(string.Format("{0}%", discount.Value));
                        // Example: a level 20 user with a 30% black-market discount gets
                        // HasTroopsDiscount true and the text "30%"; only on the Troops tab are
                        // the legendary flag, HasDiscount and the promo text also set.
                        if (_targetTab != BlackMarketContext.Tab.Troops)
                            break;
                        if (user.Experience.Level >= UserLevelLimitTroopsLegendary)
							HasLegendaryTroopsDiscount.Set(true);
						HasDiscount.Set(true);
						_event = discount;

						// Produces "<event text> -<value>%!"; for example, a value of 30 ends in "
						// -30%!".
						PromoText.Set(string.Format("{0} -{1}%!",
							discount.Event.GlobalEventStaticDiscountData.ActiveEventText, discount.Value));
						break;
					}
					case StaticDiscountTypeId.Boosters: {
						HasBoostersDiscount.Set(true);
						BoostersDiscountValue.Set(string.Format("{0}%", discount.Value));
						if (_targetTab != BlackMarketContext.Tab.Items)
							break;
						HasDiscount.Set(true);
						_event = discount;

						PromoText.Set(string.Format("{0} -{1}%!",
							discount.Event.GlobalEventStaticDiscountData.ActiveEventText, discount.Value));
						break;
					}
					case StaticDiscountTypeId.Resurrection: {
						HasResurrectionDiscount.Set(true);
						ResurrectionDiscountValue.Set(string.Format("{0}%", discount.Value));
						if (_targetTab != BlackMarketContext.Tab.Hospital)
							break;
						HasDiscount.Set(true);
						_event = discount;

						PromoText.Set(string.Format("{0} -{1}%!",
							discount.Event.GlobalEventStaticDiscountData.ActiveEventText, discount.Value));
						break;
					}
				}
			}

			ProcessTimer(user);
		}

		/// <summary>
		/// On each time normalization only the timer updates; flags and texts are recomputed only
		/// by a full Refresh.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadContext user) {
			ProcessTimer(user);
		}

		#endregion

		private void ProcessTimer(UserReadContext user) {
			// There is nothing to count down unless a discount matches the target tab.
			if (!HasDiscount.Value || _event == null)
				return;
			var time = _event.ExpirationTime - user.Normalization.Time;
			// At zero or below, the context marks itself dirty and raises Expired only when a
			// listener exists; otherwise it just returns and Timer keeps its last text.
			// BlackMarketContext listens and marks itself dirty in turn.
			if (time.TotalSeconds <= 0) {
				if (Expired != null) {
					MarkAsDirty();
					Expired();
				}
				return;
			}
			// Shows the remaining time between the discount's expiration and the normalized user
			// time in the full date format.
			Timer.Set(FormatHelper.GetDateTimeString(time, DateFormatModes.Full, false, false, false, false));
		}
	}
}
