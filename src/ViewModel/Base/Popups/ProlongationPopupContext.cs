/*
 * Fills a popup that offers black-market items for extending one running effect, chosen by
 * State.EffectType. Set stores the effect type in EffectType for binding, and Subscribe enables
 * the user's effect and black-market change events. Refresh picks the title, description and item
 * list for that effect from the user read context. Time and power items are ordered through
 * GetMergedItems, which groups them by a rounded value, while resource and consumption boosts are
 * ordered by item id. Effect types with no case leave the title, description and items as they
 * were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Common;
using Assets.Model.Base.Gameplay.Effects;
using Assets.Model.Base.Gameplay.Misc;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Forms.BlackMarket;
using Assets.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.ViewModel.Base.Popups
{
	public class ProlongationPopupContext : PopupContextRefreshable<ProlongationPopupContext.State>
	{
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        /// <summary>
        /// Each case fills this with its own item context type, so the bound item views differ by
        /// effect.
        /// </summary>
        public readonly ContextList<BlackMarketItemBaseContext> Items = new ContextList<BlackMarketItemBaseContext>();
        public readonly IntProperty EffectType = new IntProperty();

		public class State
		{
			public EffectTypeId EffectType;
		}

		public ProlongationPopupContext()
		{
		}

	    protected override void Set()
        {
			EffectType.Set((Int32)CurrentState.EffectType);
        }

	    protected override void Subscribe(UserReadContext user)
	    {
            // The item lists built in Refresh come from active effects and black-market items, the
            // two sources enabled here.
            Subscriber.Enable(user.Effect.OnEffectsChanged);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

		protected override void Refresh(UserReadContext user)
		{
			switch (CurrentState.EffectType)
			{
				case EffectTypeId.UserAutoMoveTroopsBunker:
			        SetInfo("popup-prolongPopup-autoHide-title", "popup-prolongPopup-autoHide-description");

				    // Auto-hide items are grouped by duration rounded to whole seconds, shortest
				    // first. For example, durations 3600, 1800 and 3600.4 come out as the 1800
				    // item, then both 3600 items in provider order.
				    Items.GetSetter(GetMergedItems(BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.AllItems), p => (Int32) Math.Round(p.Item.EffectData.TimeSeconds))).Set<BlackMarketAutoHideItemContext>();

					break;

			    case EffectTypeId.UraniumMiningBoost:
			        SetInfo("popup-prolongPopup-uraniumMiningBoost-title", "popup-prolongPopup-uraniumMiningBoost-description");

			        // Keeps items that can be bought or that the user already holds, then only
			        // those boosting uranium, ordered by item id.
			        Items.GetSetter(BlackMarketItemsProvider.GetResourceAccelerationItems(user, BlackMarketItemsProvider.State.AllItems)
			            .Where(i => i.Item.HasPrice || i.Count > 0)
			            .Where(parameters => parameters.Item.ResourcesBoostData.Resources.Uranium > 0)
			            .OrderBy(parameters => parameters.Item.Id))
			            .Set<BlackMarketResourceBoostContext>();

			        break;

                // Same filter and order as the uranium case, keyed on titanite instead.
                case EffectTypeId.TitaniteMiningBoost:
                    SetInfo("popup-prolongPopup-titaniteMiningBoost-title", "popup-prolongPopup-titaniteMiningBoost-description");

                    Items.GetSetter(BlackMarketItemsProvider.GetResourceAccelerationItems(user, BlackMarketItemsProvider.State.AllItems)
                        .Where(i => i.Item.HasPrice || i.Count > 0)
                        .Where(parameters => parameters.Item.ResourcesBoostData.Resources.Titanite > 0)
                        .OrderBy(parameters => parameters.Item.Id))
                        .Set<BlackMarketResourceBoostContext>();

                    break;

                // Same filter and order again, keyed on money.
                case EffectTypeId.MoneyMiningBoost:
                    SetInfo("popup-prolongPopup-moneyMiningBoost-title", "popup-prolongPopup-moneyMiningBoost-description");

                    Items.GetSetter(BlackMarketItemsProvider.GetResourceAccelerationItems(user, BlackMarketItemsProvider.State.AllItems)
                        .Where(i => i.Item.HasPrice || i.Count > 0)
                        .Where(parameters => parameters.Item.ResourcesBoostData.Resources.Money > 0)
                        .OrderBy(parameters => parameters.Item.Id))
                        .Set<BlackMarketResourceBoostContext>();

                    break;

		        // Consumption items need no resource check; only the buyable-or-owned filter and
		        // the id order apply.
		        case EffectTypeId.MoneyConsumptionReduce:
		            SetInfo("popup-prolongPopup-moneyConsumptionReduce-title", "popup-prolongPopup-moneyConsumptionReduce-description");

		            Items.GetSetter(BlackMarketItemsProvider.GetConsumptionBoostItems(user, BlackMarketItemsProvider.State.AllItems)
		                .Where(i => i.Item.HasPrice || i.Count > 0)
		                .OrderBy(parameters => parameters.Item.Id))
		                .Set<BlackMarketConsumptionBoostItemContext>();

		            break;

		        // Both power bonuses share one path; only the text keys differ.
		        case EffectTypeId.UserAttackPowerBonus:
		        case EffectTypeId.UserDefensePowerBonus:
			        {
				        if (CurrentState.EffectType == EffectTypeId.UserAttackPowerBonus)
				        {
					        SetInfo("popup-prolongPopup-userAttackPowerBonus-title", "popup-prolongPopup-userAttackPowerBonus-description");
				        }
				        else
				        {
					        SetInfo("popup-prolongPopup-userDefensePowerBonus-title", "popup-prolongPopup-userDefensePowerBonus-description");
				        }

				        // Asks the provider only for items of this one effect type, then groups
				        // them by power, lowest first. Math.Round rounds midpoints to even, so 2.5
				        // becomes 2, and a missing power counts as 0.
				        Items.GetSetter(GetMergedItems(BlackMarketItemsProvider.GetEffectItems(user,
						        BlackMarketItemsProvider.State.AllItems, null, new[] { CurrentState.EffectType }), p => (Int32) Math.Round(p.Item.EffectData.Power ?? 0d))).Set<BlackMarketIncreasePowerItemContext>();
				        break;
			        }
			}
		}

		/// <summary>
		/// Buckets items by key in a SortedDictionary, then yields the buckets in ascending key
		/// order and each bucket's items in input order, so ties keep the provider's order. Being
		/// an iterator, it runs only when the result is enumerated. Example: keys 5, 2, 5 for items
		/// A, B, C give B, A, C.
		/// </summary>
		private static IEnumerable<BlackMarketItemBaseContext.Parameters> GetMergedItems(IEnumerable<BlackMarketItemBaseContext.Parameters> itemsToMerge,
			Func<BlackMarketItemBaseContext.Parameters, Int32> keySelector)
		{
			var result = new SortedDictionary<int, List<BlackMarketItemBaseContext.Parameters>>();

			foreach (var itemToMerge in itemsToMerge)
			{
				var key = keySelector(itemToMerge);

				List<BlackMarketItemBaseContext.Parameters> list;
				// The first item for a key opens its bucket; later items with the same key are
				// appended to it.
				if (!result.TryGetValue(key, out list))
				{
					list = new List<BlackMarketItemBaseContext.Parameters>();

					result.Add(key, list);
				}

				list.Add(itemToMerge);
			}

			foreach (var list in result.Values)
			{
				foreach (var parameters in list)
				{
					yield return parameters;
				}
			}
		}

		/// <summary>
		/// Both values are set from localization keys, not literal text.
		/// </summary>
		private void SetInfo(string titleKey, string descriptionKey)
		{
			Title.SetLocalizedValue(titleKey);
			Description.SetLocalizedValue(descriptionKey);
		}
	}
}
