/*
 * Trophy context that rebuilds resource, troop, VIP and boost items directly from Params instead
 * of through the regular context's logic. The power and bunker overrides run the base setup first
 * and then overwrite only Value. The four overrides that build an item themselves end by copying
 * Params.Weight into Weight. SetResourcesInfo replaces the base resource info with a localized
 * line or the bare resource name.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.ViewModel.Base.Controls.TrophyItems
{
	public class TrophyAggressivePackContext : TrophyItemRegularContext
	{		
		protected override void SetResourceItemParameters()
		{
			ShowDescription.Set(false);
			// Falls back to DoubleValue when Count is zero, which makes count a double: Count 0
			// and DoubleValue 2.7 give Value 2.7, while the cast on the Count line truncates it to
			// 2.
			var count = Params.Count != 0 ? Params.Count : Params.DoubleValue;			
			Value.Set(count);
			Count.Set((int)count);
			ResourceType.Set((int)Params.Resource);
			Title.Set(Params.DoubleValue);
			ItemsQuantity.Set(GetFormatedValue(Params.Count));			
			Weight = Params.Weight;
		}
		
		protected override void SetTroopItem()
		{
			ShowDescription.Set(false);
			Value.Set(GetFormatedValue(Params.Count));
			TroopsType.Set((int)Params.Troop);
			// Title and Description both take the static object type name for the troop id, and
			// Info copies the title just set.
			Title.Set(Model.Base.Gameplay.Static.StaticData.GetObjectType((int)Params.Troop).Name);
			TitleVisibility.Set(true);
			Info.Set(Title.Value);
			Description.Set(Model.Base.Gameplay.Static.StaticData.GetObjectType((int)Params.Troop).Name);
			TroopKindId.Set(Assets.ViewModel.Base.Common.Misc.TrophyHelper.GetTroopKingId((int)Params.Troop));			
			Weight = Params.Weight;
		}
		
		protected override void SetVipItem()
		{
			Value.Set(GetFormatedValue(Params.Count));
			
			// Value is set before the switch, so Worker, TemporalWorker and types with no case
			// keep the formatted Count, while ConstructionBlocks overwrites it with DoubleValue.
			switch (Params.Trophy)
			{
				case Types.VipPointsItem:
					// DoubleValue drives the icon index, the title and the info text alike.
					VipIndex.Set(Base.Common.Misc.TrophyHelper.GetVipPointsType((int)Params.DoubleValue));
					Title.Set(Base.Common.Misc.TrophyHelper.SetName(Params.Trophy, null, Params.DoubleValue));
					TitleVisibility.Set(true);
					Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipPoints", Params.DoubleValue);
					Value.Set(GetFormatedValue(Params.Count));
					break;
				case Types.VipActivator:
					VipIndex.Set(Base.Common.Misc.TrophyHelper.GetVipActivatorType((int)Params.DoubleValue));
					// DoubleValue goes through GetTimeString twice, once for the title and once,
					// with the other flag, for the info text.
					Title.Set(GetTimeString(Params.DoubleValue, false));
					ItemsQuantity.Set(GetFormatedValue(Params.Count));
					TitleVisibility.Set(true);
					Info.SetLocalizedValue("popups-sessionChestLoyaltyPopup-trophyItemInfo-vipActivators", GetTimeString(Params.DoubleValue, true));
					break;
				case Types.Worker:
					Info.SetLocalizedValue("forms-buildingShop-workers_workerName");
					break;
				case Types.ConstructionBlocks:
					Value.Set(GetFormatedValue(Params.DoubleValue));
					Info.SetLocalizedValue("controls-trophyItem-constructionBlocks");
					break;
				case Types.TemporalWorker:
					var temporalWorkerItem = Model.Base.Gameplay.Static.StaticData.Current.BlackMarketData.GetType((int)Model.Base.Gameplay.Shop.BlackMarket.Data.BlackMarketItemId.AdditionalConstructionWorker);

					// The lookup can return null, and then Info is left as it was.
					if (temporalWorkerItem != null)
					{
						Info.Set(temporalWorkerItem.Name);
					}
					break;
			}
			
			Weight = Params.Weight;
		}
		
		protected override void SetIncreasePowerItem()
		{
			base.SetIncreasePowerItem();
			// Replaces whatever Value the base chose with the Count property cast to int.
			Value.Set((int)Count);
		}
		
		protected override void SetBoostItem()
		{
			switch (Params.Trophy)
			{
				case Types.TimeBoost:
					TimeBoostType.Set(Params.TimeBoostIndex);	
					Value.Set(GetFormatedValue(Params.Count));
					Info.SetLocalizedValue("controls-trophyItem-timeBoosterInfo", Params.StringValue);
					Description.SetLocalizedValue("controls-trophyItem-timeBoosterInfo", Params.Count);
					break;
				case Types.ResourceBoost:
					ResourceBoostType.Set(Params.ResourceBoostIndex);		
					Value.Set(GetFormatedValue(Params.Count));
					Info.SetLocalizedValue("controls-trophyItem-resourceBoosterInfo", Params.StringValue);
					Description.SetLocalizedValue("controls-trophyItem-resourceBoosterInfo", Params.StringValue);
					break;
				case Types.TroopsBoost:
					Info.SetLocalizedValue("controls-trophyItem-troopBoosterInfo", Params.StringValue);	
					Value.Set(GetFormatedValue(Params.Count));
					TroopBoostType.Set(Params.TimeBoostIndex);			
					break;
				case Types.ConsumptionReduce:
					Info.SetLocalizedValue("controls-trophyItem-consumptionReduce", Params.StringValue, Base.Common.Misc.BlackMarketItemHelper.GetBoostTitle(Params.DoubleValue));					
					Description.Set(Info);
					Title.Set(Params.Count);
					ResourceBoostType.Set(Params.ResourceBoostIndex);
					Value.Set(GetFormatedValue(Params.Count));
					// DoubleValue is read as seconds here, so 3600 becomes a one-hour span in
					// short format.
					Duration.Set(Base.Common.Misc.FormatHelper.GetDateTimeString(System.TimeSpan.FromSeconds(Params.DoubleValue), Base.Common.Misc.DateFormatModes.Short));
					break;
			}
			
			// This runs for every trophy type, including ones with no case above, so only
			// ResourceBoost hides the title.
			TitleVisibility.Set(Params.Trophy != Types.ResourceBoost);
			Weight = Params.Weight;
		}
		
		protected override void SetAutoMoveTroopsBunkerItem()
		{
			base.SetAutoMoveTroopsBunkerItem();
			Value.Set(Params.Count);
		}
		
		protected override void SetResourcesInfo(string resource, double value, long count)
		{
			// A zero count shows just the resource name, and any other count shows a localized
			// line built from the name and value.
			Info.Set(count != 0 ? Model.Base.Common.Localization.Localizer.Instance.Localize("controls-trophyItem-resourceInfo", resource, value) : resource);	
		}
	}
}
