/*
 * Trophy context for battle results that fills inventory items, keys and resources with rarity,
 * chest tier and description text. Set runs the base setup and then forces ShowDescription on.
 * BackgroundTypeId is set to 0 here and is the hook that subclasses override.
 */
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Common.Misc;
using static Assets.ViewModel.Base.Forms.Questinfo.Trophies;
using System;

namespace Assets.ViewModel.Base.Controls.TrophyItems
{
	public class TrophyItemBattleResultContext : TrophyItemRegularContext
	{
		/// <summary>
		/// Holds the rareness of the shown inventory item or key as an int.
		/// </summary>
		public readonly IntProperty Rareness = new IntProperty();
		
		public override void Set(Model.Base.Gameplay.UserReadContext user, Parameters value)
		{
			base.Set(user, value);
			ShowDescription.Set(true);
		}
		
		protected override void SetInventoryItem()
		{
			InventoryItem.Set(Params.InventoryItem.TypeId);
			Rareness.Set((int)Params.InventoryItem.Rareness);
			ShowQuantity.Set(false);

			// Items without a tier stop here, with no chest tier or description set.
			if (!Params.InventoryItem.Tier.HasValue)
			{
				return;
			}
			
			if (Params.Trophy == Types.InventoryChest)
			{
				// For chests the tier value is read as a technology id, and the four known ids map
				// to chest tiers 1 to 4. Any other id leaves ChestTier and Description untouched.
				switch ((TechnologyTypeId)Params.InventoryItem.Tier.Value)
				{
					case TechnologyTypeId.Barracks:
						ChestTier.Set(1);
						Description.SetLocalizedValue("forms-formHero_inventoryItemSealed_typeNords");
						break;
					case TechnologyTypeId.MotorizedInfantryFactory: 
						ChestTier.Set(2);
						Description.SetLocalizedValue("forms-formHero_inventoryItemSealed_typeOrks");
						break;
					case TechnologyTypeId.ArtillerySystemsCenter: 
						ChestTier.Set(3);
						Description.SetLocalizedValue("forms-formHero_inventoryItemSealed_typeElves");
						break;
					case TechnologyTypeId.AerospaceComplex:
						ChestTier.Set(4);
						Description.SetLocalizedValue("forms-formHero_inventoryItemSealed_typeDragons");
						break;
				}
			}
			else
			{
				var inventoryItemData = StaticData.Current.InventoryData.GetInventoryItem(Params.InventoryItem.TypeId);

				if (inventoryItemData != null)
				{
					Description.Set(inventoryItemData.Name);
				}
			}
		}
		
		protected override void SetInventoryKey()
		{
			Rareness.Set((int)Params.InventoryKey.Rareness);
			KeyRarity.Set((int)Params.InventoryKey.Rareness);
			ShowQuantity.Set(false);
			var techId = (TechnologyTypeId)Params.InventoryKey.RequiredTechnology;			
			Description.Set(Base.Common.Misc.BlackMarketItemHelper.GetInventoryItemText(techId));
			// ChestTier and KeyRace get the same value, derived from the key's required
			// technology.
			ChestTier.Set(BlackMarketItemHelper.GetInventoryItemTypeId(techId, false));		
			KeyRace.Set(BlackMarketItemHelper.GetInventoryItemTypeId(techId, false));		
		}
		
		protected override void SetResourceItem()
		{
			// Rounds half away from zero, so 2.5 shows as 3 instead of banker's rounding to 2.
			var value = (long)Math.Round(Params.DoubleValue, MidpointRounding.AwayFromZero);
			Value.Set(GetFormatedValue(value));
			// The top index is shown only when Count exceeds 1.
			ShowTopIndex.Set(Params.Count>1);
			ResourceType.Set((int)Params.Resource);
			Title.Set(Params.DoubleValue);
			ItemsQuantity.Set(GetFormatedValue(Params.Count));
			Description.Set(GetResourcesDescription(Params.Resource));
			Weight = Params.Weight;
		}

		protected override void SetBackgroundTypeId()
		{
			BackgroundTypeId.Set(0);
		}
    }
}
