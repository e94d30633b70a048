/*
 * Static helpers for the black market screens that turn BlackMarketItem static data, ids and
 * durations into icon indexes, item categories, localized titles and overflow warnings, and that
 * check user state before an item is bought or used. Most methods are plain mappings with no
 * state. Others take a UserReadContext, or open one through AppModel.ReadUser or
 * ReadUserOrUseCurrent and dispose it before returning. CheckPrice,
 * ValidateAdditionalRobberyItemUsage, CheckIfActive and CheckIfHasItem also open a message box or
 * alert popup as a side effect, so callers need not show their own message. Inputs outside a
 * mapping either throw an Exception with a fixed text or fall back to 0 or null, depending on the
 * method.
 */
namespace Assets.ViewModel.Base.Common.Misc {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Assets.Dependencies.Logging;
	using Assets.Model.Base;
	using Assets.Model.Base.Common.Localization;
	using Assets.Model.Base.Gameplay;
	using Assets.Model.Base.Gameplay.Common;
	using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
	using Assets.Model.Base.Gameplay.Effects;
	using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
	using Assets.Model.Base.Gameplay.Static;
	using Assets.ViewModel.Base.Common.Navigation;
	using Assets.ViewModel.Base.Forms;
	using Assets.ViewModel.Base.Popups;

	public static class BlackMarketItemHelper {
		/// <summary>
		/// Compared against TimeSpan.Days, which is the whole-day component of a duration. Values
		/// above it pick the "long" icon variants, and a value equal to it picks the singular
		/// title.
		/// </summary>
		private const Int32 MinDaysAmount = 1;
		/// <summary>
		/// Pack-size threshold in GetResourceItemIconId. Only amounts strictly above it get the
		/// larger icon, so a pack of exactly 3000 uses the small one.
		/// </summary>
		private const Int32 MinResourcePackage = 3000;
		private const Int32 MinBoostPercent = 25;
		
		/// <summary>
		/// Used only by GetAutoHideIconId, which logs ids it has no case for.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		/// <summary>
		/// Picks the first positive resource in a fixed priority order: Money, Uranium, GoldMoney,
		/// Biochips, Titanite, ConstructionItems. If every field is zero or negative, the result is
		/// Money.
		/// </summary>
		public static ResourceTypeId GetResourceTypeId( Resources resources ) {
			if ( resources.Money > 0 ) {
				return ResourceTypeId.Money;
			}

			if ( resources.Uranium > 0 ) {
				return ResourceTypeId.Uranium;
			}

			if ( resources.GoldMoney > 0 ) {
				return ResourceTypeId.GoldMoney;
			}

			if ( resources.Biochips > 0 ) {
				return ResourceTypeId.Biochips;
			}

			if ( resources.Titanite > 0 ) {
				return ResourceTypeId.Titanite;
			}

			return ( resources.ConstructionItems > 0 ) ? ResourceTypeId.ConstructionItems : ResourceTypeId.Money;
		}

		/// <summary>
		/// Returns null only when Money, Uranium and Titanite are all positive, which
		/// GetResourceAccelerationIconId treats as the combined boost. Otherwise it uses a priority
		/// order like GetResourceTypeId's and falls back to Money.
		/// </summary>
		public static ResourceTypeId? GetResourceBoostTypeId( Resources resources ) {
			Boolean moneySelected = resources.Money > 0;
			Boolean uraniumSelected = resources.Uranium > 0;
			Boolean titaniteSelected = resources.Titanite > 0;

			if ( moneySelected && uraniumSelected && titaniteSelected ) {
				return null;
			}

			if ( moneySelected ) {
				return ResourceTypeId.Money;
			}

			if ( uraniumSelected ) {
				return ResourceTypeId.Uranium;
			}

			if ( resources.GoldMoney > 0 ) {
				return ResourceTypeId.GoldMoney;
			}

			if ( resources.Biochips > 0 ) {
				return ResourceTypeId.Biochips;
			}

			return ( titaniteSelected ) ? ResourceTypeId.Titanite : ResourceTypeId.Money;
		}

		/// <summary>
		/// Opens a read context only for the duration of the check and disposes it before returning
		/// the result.
		/// </summary>
		public static Boolean HaveArtefacts( params Int32[ ] techIds ) {
			using ( UserReadContext user = AppModel.ReadUserOrUseCurrent() ) {
				return HaveArtefacts( user, techIds );
			}
		}

		/// <summary>
		/// Returns true as soon as any inventory chest item for the given technologies has a
		/// purchase count of zero. Technology ids missing from InventoryChestsByTechnology are
		/// skipped. With the feature flag set, the result is false whatever the ids are.
		/// </summary>
		public static Boolean HaveArtefacts( UserReadContext user, params Int32[ ] techIds ) {
			if ( AppModel.Settings.Features.InventoryChestsDisabled ) {
				return false;
			}

			// An empty params array means every technology that has chests, not none of them.
			if ( techIds.Length == 0 ) {
				techIds = StaticData.Current.BlackMarketData.InventoryChestsByTechnology.Keys.ToArray( );
			}

			foreach ( Int32 techId in techIds ) {
				if ( !StaticData.Current.BlackMarketData.InventoryChestsByTechnology.TryGetValue( techId, out List< BlackMarketItem > items ) ) {
					continue;
				}

				foreach ( BlackMarketItem item in items ) {
					if ( user.BlackMarket.GetPurchasedItemsCount( item.Id ) == 0 ) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only the two technology pack types get their own icons; every other pack type uses the
		/// building icon.
		/// </summary>
		public static BlackMarketPackIconType GetBlackMarketPackIconType( BlackMarketPackType type ) {
			BlackMarketPackType blackMarketPackType = type;
			switch ( blackMarketPackType ) {
				case BlackMarketPackType.UpgradeTechnology1:
					return BlackMarketPackIconType.UpgradeTechnology1;
				case BlackMarketPackType.UpgradeTechnology2:
					return BlackMarketPackIconType.UpgradeTechnology2;
			}

			return BlackMarketPackIconType.UpgradeBuilding;
		}

		/// <summary>
		/// Technologies without a case keep 0, the same value as Barracks. For a chest, one is
		/// added to the base value, so ArtillerySystemsCenter gives 2, or 3 when isChest is true.
		/// </summary>
		public static Int32 GetInventoryItemTypeId( TechnologyTypeId technologyTypeId, Boolean isChest = false ) {
			Int32 resultTypeId = 0;
			TechnologyTypeId staticBonusType = technologyTypeId;

			switch ( staticBonusType ) {
				case TechnologyTypeId.MotorizedInfantryFactory: {
					resultTypeId = 1;
					break;
				}
				case TechnologyTypeId.ArtillerySystemsCenter: {
					resultTypeId = 2;
					break;
				}
				case TechnologyTypeId.Barracks: {
					resultTypeId = 0;
					break;
				}
				case TechnologyTypeId.AerospaceComplex: {
					resultTypeId = 3;
					break;
				}
			}

			return isChest ? ( resultTypeId + 1 ) : resultTypeId;
		}

		/// <summary>
		/// Ids without a case return 0, which is the same index as EffectUserAttackPowerBonus10P.
		/// </summary>
		public static Int32 GetIncreasePowerIconIndex(BlackMarketItemId id)
		{
			switch(id)
			{
				case BlackMarketItemId.EffectUserAttackPowerBonus10P:			return 0;
				case BlackMarketItemId.EffectUserAttackPowerBonus10PBlack:		return 1;
				case BlackMarketItemId.EffectUserAttackPowerBonus20P:			return 2;
				case BlackMarketItemId.EffectUserDefensePowerBonus10P:			return 3;
				case BlackMarketItemId.EffectUserDefensePowerBonus10PBlack:		return 4;
				case BlackMarketItemId.EffectUserDefensePowerBonus20P:			return 5;
				default:														return 0;
			}
		}

		/// <summary>
		/// Uses the same technology cases as GetInventoryItemTypeId. An unmatched technology
		/// returns an empty string without calling the localizer.
		/// </summary>
		public static String GetInventoryItemText( TechnologyTypeId technologyTypeId ) {
			String result = string.Empty;
			TechnologyTypeId staticBonusType = technologyTypeId;

			switch ( staticBonusType ) {
				case TechnologyTypeId.MotorizedInfantryFactory: {
					result = "forms-battleResult_inventoryItemKey_typeOrks";
					break;
				}
				case TechnologyTypeId.ArtillerySystemsCenter: {
					result = "forms-battleResult_inventoryItemKey_typeElves";
					break;
				}
				case TechnologyTypeId.Barracks: {
					result = "forms-battleResult_inventoryItemKey_typeNords";
					break;
				}
				case TechnologyTypeId.AerospaceComplex: {
					result = "forms-battleResult_inventoryItemKey_typeDragons";
					break;
				}
			}

			return ( !string.IsNullOrEmpty( result ) ) ? ( Localizer.Instance.Localize( result ) ) : result;
		}

		/// <summary>
		/// The check passes when the price is less than or equal to the user's current raw amount
		/// of that resource, so an exact match is allowed. The shortfall message opens only after
		/// the read context has been disposed.
		/// </summary>
		public static Boolean CheckPrice( ResourceTypeId typeId, Double price ) {
			Boolean result;

			using ( UserReadContext user = AppModel.ReadUser( ) ) {
				result = ( price <= user.Resources.Raw.FromType( typeId ) );
			}

			if ( !result ) {
				AppViewModel.Dialogs.OpenMessageBox( Localizer.Instance.Localize( "model-logic-errorManager-notEnoughResources" ), DialogResult.Ok, true );
			}

			return result;
		}

		/// <summary>
		/// Each of the four package resources has a small/large icon pair chosen by the pack
		/// amount, for example 5000 Money gives 1 and 3000 Money gives 0. GoldMoney and
		/// ConstructionItems always have fixed icons.
		/// </summary>
		public static Int32 GetResourceItemIconId( ResourceTypeId typeId, BlackMarketItem item ) {
			switch ( typeId ) {
				case ResourceTypeId.Money: {
					if ( item.ResourcesData != null  ) {
						return ( ( Int32 ) item.ResourcesData.Resources.GetAny() > MinResourcePackage ) ? 1 : 0;
					}

					// When ResourcesData is null, control falls out of the switch to the
					// construction-points check below instead of throwing right away.
					break;
				}
				case ResourceTypeId.Titanite: {
					if ( item.ResourcesData != null ) {
						return ( ( Int32 ) item.ResourcesData.Resources.GetAny() > MinResourcePackage ) ? 3 : 2;
					}

					break;
				}
				case ResourceTypeId.Uranium: {
					if ( item.ResourcesData != null  ) {
						return ( ( Int32 ) item.ResourcesData.Resources.GetAny() > MinResourcePackage ) ? 5 : 4;
					}

					break;
				}
				case ResourceTypeId.Biochips: {
					if ( item.ResourcesData != null ) {
						return ( ( Int32 ) item.ResourcesData.Resources.GetAny() > MinResourcePackage ) ? 7 : 6;
					}

					break;
				}
				case ResourceTypeId.GoldMoney: {
					return 8;
				}
				case ResourceTypeId.ConstructionItems: {
					return 9;
				}
			}

			// Reached for other resource types, or for a package type whose ResourcesData is null;
			// an item with construction points data still gets icon 10.
			if ( item.ConstructionPointsData !=  null ) {
				return 10;
			}

			throw new Exception( "Undeffined resource item in black market" );
		}

		/// <summary>
		/// A null typeId, as GetResourceBoostTypeId returns for the combined boost, maps to 6 or 7.
		/// Money, Titanite and Uranium map to pairs from 0 to 5, and any other type throws. In each
		/// pair the larger index means more than one whole day, so 172800 seconds (Days 2) is long
		/// and 86400 seconds (Days 1) is short.
		/// </summary>
		public static Int32 GetResourceAccelerationIconId( ResourceTypeId? typeId, BlackMarketItem item ) {
			if ( item == null || item.ResourcesBoostData == null ) {
				throw new Exception( "Undeffined resource item in black market" );
			}

			if ( !typeId.HasValue ) {
				TimeSpan boostTimeSpan = TimeSpan.FromSeconds( item.ResourcesBoostData.DurationSeconds );
				return ( boostTimeSpan.Days > MinDaysAmount ) ? 7 : 6;
			}

			if ( typeId.HasValue ) {
				switch ( typeId.Value ) {
					case ResourceTypeId.Money: {
						TimeSpan boostTimeSpan = TimeSpan.FromSeconds( item.ResourcesBoostData.DurationSeconds );
						return (boostTimeSpan.Days > MinDaysAmount) ? 1 : 0;
					}
					case ResourceTypeId.Titanite: {
						TimeSpan boostTimeSpan = TimeSpan.FromSeconds( item.ResourcesBoostData.DurationSeconds );
						return (boostTimeSpan.Days > MinDaysAmount) ? 3 : 2;
					}
					case ResourceTypeId.Uranium: {
						TimeSpan boostTimeSpan = TimeSpan.FromSeconds( item.ResourcesBoostData.DurationSeconds );
						return (boostTimeSpan.Days > MinDaysAmount) ? 5 : 4;
					}
				}
			}

			throw new Exception( "Undeffined resource item in black market" );
		}

		/// <summary>
		/// Ids other than the four listed consumption boosts return 0, the same icon as the 1-day
		/// 25 boost.
		/// </summary>
		public static Int32 GetConsumptionBoostIconId( BlackMarketItem item ) {
			if ( item == null || item.ResourceConsumptionData == null ) {
				throw new Exception( "Undeffined consumption boost item in black market" );
			}

			return ( item.Id == (int)BlackMarketItemId.Boost1DayMoneyConsumption25 ) ? 0
				: ( item.Id == (int)BlackMarketItemId.Boost3DayMoneyConsumption25 ) ? 1
				: ( item.Id == (int)BlackMarketItemId.Boost1DayMoneyConsumption50 ) ? 2
				: ( item.Id == (int)BlackMarketItemId.Boost3DayMoneyConsumption50 ) ? 3
				: 0;
		}

		/// <summary>
		/// The item must carry the UserAutoMoveTroopsBunker effect or this throws. Both 4-hour
		/// variants share icon 0. An id without a case is logged and still returns 0.
		/// </summary>
		public static Int32 GetAutoHideIconId( BlackMarketItem item ) {
			if ( item == null || item.EffectData == null || (item.EffectData.TypeId != EffectTypeId.UserAutoMoveTroopsBunker) ) {
				throw new Exception( "Undeffined resource item in black market" );
			}

			switch ( ( BlackMarketItemId ) item.Id ) {
				case BlackMarketItemId.EffectUserAutoMoveTroopsBunker4HBlack: {
					return 0;
				}
				case BlackMarketItemId.EffectUserAutoMoveTroopsBunker8H: {
					return 1;
				}
				case BlackMarketItemId.EffectUserAutoMoveTroopsBunker4H: {
					return 0;
				}
				default: {
					Log.Error( "<b>Achtung!</b> Not processed autohide item id" );
					break;
				}
			}

			return 0;
		}

		/// <summary>
		/// BoostData must be set; the icon then comes from its duration alone.
		/// </summary>
		public static Int32 GetAccelerationBoostIconId( BlackMarketItem item ) {

            if(null == item.BoostData) { throw new Exception("BlackMarkeItem BoostData is null"); }

			return GetAccelerationBoostIconId( item.BoostData.TimeSeconds );
		}

		/// <summary>
		/// Matches single TimeSpan components in order: minutes, then hours, then days. For
		/// example, 3600 seconds has Minutes 0 and Hours 1, so it returns 6, and 86400 seconds has
		/// Days 1 and returns 10. Any duration whose components match none of the listed values
		/// throws.
		/// </summary>
		public static Int32 GetAccelerationBoostIconId(Double timeSeconds)
		{
			TimeSpan boostTimeSpan = TimeSpan.FromSeconds( timeSeconds );

			if ( boostTimeSpan.Minutes == 1 ) {
				return 0;
			}

			if ( boostTimeSpan.Minutes == 3 ) {
				return 1;
			}

			if ( boostTimeSpan.Minutes == 5 ) {
				return 2;
			}

			if ( boostTimeSpan.Minutes == 10 ) {
				return 3;
			}

			if ( boostTimeSpan.Minutes == 15 ) {
				return 4;
			}

			if ( boostTimeSpan.Minutes == 30 ) {
				return 5;
			}

			if ( boostTimeSpan.Hours == 1 ) {
				return 6;
			}

			if ( boostTimeSpan.Hours == 4 ) {
				return 7;
			}

			if ( boostTimeSpan.Hours == 8 ) {
				return 8;
			}

			if ( boostTimeSpan.Hours == 12 ) {
				return 9;
			}

			if ( boostTimeSpan.Days == 1 ) {
				return 10;
			}

			throw new Exception( "BlackMarkeItem unknown construction acceleration boost" );
		}

		/// <summary>
		/// Only the Days component is shown. Exactly one day picks the singular key, and any other
		/// day count, including 0, picks the plural key with that number.
		/// </summary>
		public static String GetBoostTitle( Double seconds ) {
			TimeSpan boostTimeSpan = TimeSpan.FromSeconds( seconds );
			
			return ( boostTimeSpan.Days == MinDaysAmount ) ?
				Localizer.Instance.Localize( "forms-blackMarket-boostDuration-oneDay", boostTimeSpan.Days ) :
				Localizer.Instance.Localize( "forms-blackMarket-boostDuration-severalDays", boostTimeSpan.Days );
		}

		/// <summary>
		/// Expects ResourcesBoostData to be set; the title is filled with whichever amount GetAny
		/// returns from the boost's resources.
		/// </summary>
		public static String GetResourceBoostTitle( BlackMarketItem item ) {
			return 
				Localizer.Instance.Localize( "forms-blackMarket-items-accelerationBoostDuration", item.ResourcesBoostData.Resources.GetAny() );
		}

        /// <summary>
        /// The checks run in a fixed order, so an item that carries several data blocks gets the
        /// first match, with production boosts ahead of construction blocks and kits. BoostData is
        /// split by its fields: a positive TimeSeconds means construction, otherwise a positive
        /// SpeedUpCoeficient means movement. Items matching nothing count as VipItems, and only a
        /// null item gives null.
        /// </summary>
        public static ItemType? GetItemType( BlackMarketItem item ) {
            if ( item == null ) {
                return null;
            }

            if ( item.ResourcesBoostData != null ) {
                return ItemType.ResourcesProductionAcceleartion;
            }

			if ( item.ConstructionPointsData != null ) {
				return ItemType.ConstructionBlocks;
			}

			if ( item.ResourcesData != null ) {
                return ItemType.ResourceKit;
            }

            if ( item.BoostData != null && item.BoostData.TimeSeconds > 0 ) {
                return ItemType.ConstructionBoost;
            }

            if ( item.BoostData != null && item.BoostData.SpeedUpCoeficient > 0 ) {
                return ItemType.MovementBoost;
            }

            if ( item.VipActivatorData != null ) {
                return ItemType.VipActivators;
            }

            if ( item.VipPointsData != null ) {
                return ItemType.VipPoints;
            }

            if ( item.StaticBonusPackData != null ) {
                return ItemType.MissionChests;
            }

            return ItemType.VipItems;
        }

		/// <summary>
		/// Returns empty text for a null item. Otherwise it formats BoostData.TimeSeconds as a full
		/// duration string through FormatHelper.
		/// </summary>
		public static String GetConstructionTimeAcceleration( BlackMarketItem item ) {
			if (item == null) {
				return string.Empty;
			}

			return FormatHelper.GetDateTimeString( TimeSpan.FromSeconds( item.BoostData.TimeSeconds ), DateFormatModes.Full, false, true, false, false );
		}

		/// <summary>
		/// The shown percent is 1 minus the coefficient, times 100. A coefficient of 0.75 gives
		/// 0.25, so icon 0 with "25". A coefficient of 0.6 gives 0.4, so icon 1 with "40". A
		/// non-positive coefficient returns null, and a remainder above 0.5 throws.
		/// </summary>
		public static SendingTroopsBoostValues GetSendingTroopsBoostValues( BlackMarketItem item ) {
			if(null == item.BoostData) { throw new Exception("BlackMarkeItem(boost sending troops) BoostData is null"); }

			if ( item.BoostData.SpeedUpCoeficient <= 0 ) {
				return null;
			}

			Double durationMultiplier =  1 - item.BoostData.SpeedUpCoeficient;
			Double percentBoost = durationMultiplier * 100;
			

			if ( durationMultiplier <= 0.25 ) {
				return new SendingTroopsBoostValues {
					IconId = 0,
					BoostExplanation = Localizer.Instance.Localize( "forms-blackMarket-item-sendingTroopsQuarterBoostExplanation" ),
					BoostName = Localizer.Instance.Localize( "forms-blackMarket-item-sendingTroopsBoostName", percentBoost)
				};
			}

			if ( durationMultiplier <= 0.5 ) {
				return new SendingTroopsBoostValues {
					IconId = 1,
					BoostExplanation = Localizer.Instance.Localize( "forms-blackMarket-item-sendingTroopsHalfBoostExplanation" ),
					BoostName = Localizer.Instance.Localize( "forms-blackMarket-item-sendingTroopsBoostName", percentBoost)
				};
			}

            throw new Exception("BlackMarkeItem(boost sending troops) unknown construction acceleration boost");
		}

		/// <summary>
		/// Uses the same arithmetic as GetSendingTroopsBoostValues, but returns text such as "25%"
		/// and never throws on the range. The Double is formatted with default formatting, so a
		/// fractional remainder shows its decimals.
		/// </summary>
		public static String GetTroopBoostPercent(BlackMarketItem item) {
			if(null == item.BoostData) { throw new Exception("BlackMarkeItem(boost sending troops) BoostData is null"); }

			if ( item.BoostData.SpeedUpCoeficient <= 0 ) {
				return string.Empty;
			}

			Double durationMultiplier =  1 - item.BoostData.SpeedUpCoeficient;
		    Double percentBoost = durationMultiplier * 100;

			return string.Format("{0}%", percentBoost);
		}

		/// <summary>
		/// Works out how much of a resource pack would go over the storage limit: pack amount plus
		/// current amount minus limit. For example, a 5000 Money pack with 8000 held and a limit of
		/// 10000 gives 3000. If the result is positive, the overflow, the storage building name and
		/// a message are filled in. Otherwise only an all-zero Res comes back, with BuildingName
		/// and Message left unset. The item must have ResourcesData, and resource types without a
		/// case come back the same way.
		/// </summary>
		public static LostResourcesParams CheckStoreCapacity( BlackMarketItem item, Boolean formatString = false) {
			ResourceTypeId resourceTypeId = item.ResourcesData.Resources.ToResourcesType();
			LostResourcesParams res = new LostResourcesParams
			{
				Res = new Resources()
			};

			using (var user = AppModel.ReadUser())
			{
				switch (resourceTypeId)
				{
					case ResourceTypeId.Money:
					{
						// The cast to int truncates any fractional part of the overflow.
						var storeCapacity = (int)(item.ResourcesData.Resources.Money + user.Resources.Raw.Money - user.Resources.ResourcesLimit.Money);
						if ( storeCapacity > 0 )
						{
							res.BuildingName = (string)StaticData.GetObjectType(BuildingTypeId.BuildingIdBank).Name;
							res.Res.Money = storeCapacity;
							// With formatString set, a localized format string replaces the plain
							// "{0} {1}"; both get the overflow amount and the localized resource
							// name.
							res.Message = string.Format(formatString ? Localizer.Instance.Localize("controls-resourceItem-meatColorCode_2") : "{0} {1}", storeCapacity, Localizer.Instance.Localize("forms-blackMarket-resourceKit-meat"));
						}
					}
						break;
					case ResourceTypeId.Titanite:
					{
						var storeCapacity = (int)(item.ResourcesData.Resources.Titanite + user.Resources.Raw.Titanite - user.Resources.ResourcesLimit.Titanite);
						if ( storeCapacity > 0 )
						{
							res.BuildingName = (string)StaticData.GetObjectType(BuildingTypeId.BuildingIdWarehouse).Name;
							res.Res.Titanite = storeCapacity;
							res.Message = string.Format(formatString ? Localizer.Instance.Localize("controls-resourceItem-steelColorCode_2") : "{0} {1}", storeCapacity, Localizer.Instance.Localize("forms-blackMarket-resourceKit-steel"));
						}
					}
						break;
					case ResourceTypeId.Uranium:
					{
						var storeCapacity = (int)(item.ResourcesData.Resources.Uranium + user.Resources.Raw.Uranium - user.Resources.ResourcesLimit.Uranium);
						if ( storeCapacity > 0 )
						{
							res.BuildingName = (string)StaticData.GetObjectType(BuildingTypeId.BuildingIdWarehouse).Name;
							res.Res.Uranium = storeCapacity;
							res.Message = string.Format(formatString ? Localizer.Instance.Localize("controls-resourceItem-goldColorCode_2") : "{0} {1}", storeCapacity, Localizer.Instance.Localize("forms-blackMarket-resourceKit-gold"));
						}
					}
						break;
					case ResourceTypeId.Biochips:
					{
						var storeCapacity = (int)(item.ResourcesData.Resources.Biochips + user.Resources.Raw.Biochips - user.Resources.ResourcesLimit.Biochips);
						if ( storeCapacity > 0 )
						{
							res.BuildingName = (string)StaticData.GetObjectType(BuildingTypeId.BuildingIdWarehouse).Name;
							res.Res.Biochips = storeCapacity;
							res.Message = string.Format(formatString ? Localizer.Instance.Localize("controls-resourceItem-biochipsColorCode_2") : "{0} {1}", storeCapacity, Localizer.Instance.Localize("forms-blackMarket-resourceKit-biochips"));
						}
					}
						break;
				}
			}

			return res;
		}
		/// <summary>
		/// Only the four alliance mission step packs map to a bonus tier; every other id gives
		/// null.
		/// </summary>
		public static StaticBonusType? GetStaticBonusType( BlackMarketItemId id ) {
			switch ( id ) {
				case BlackMarketItemId.StaticBonusPackAllianceMissionStep1: {
					return StaticBonusType.Silver;
				}
				case BlackMarketItemId.StaticBonusPackAllianceMissionStep2: {
					return StaticBonusType.Gold;
				}
				case BlackMarketItemId.StaticBonusPackAllianceMissionStep3: {
					return StaticBonusType.Platiunum;
				}
				case BlackMarketItemId.StaticBonusPackAllianceMissionStep4: {
					return StaticBonusType.Greatest;
				}
			}

			return null;
		}

		/// <summary>
		/// Reads the Minutes component first, then Hours, then Days, so a span of 1 hour 30 minutes
		/// shows "30 minutes". Exactly one hour is written as 60 minutes, two hours as "2 hours",
		/// and a span with all three components at zero gives an empty string.
		/// </summary>
		public static String GetUsualPeriodString( TimeSpan timespan ) {
			if ( timespan.Minutes > 0 ) {
				return string.Format( "{0} {1}", timespan.Minutes, Localizer.SafeLocalize( "command_timeString_minutes_long" ) );
			}

			if ( timespan.Hours > 0 ) {
				return string.Format( "{0} {1}", (timespan.Hours == 1) ? 60 : timespan.Hours, Localizer.SafeLocalize( (timespan.Hours == 1) ? "command_timeString_minutes_long" : "command_timeString_hours_long" ) );
			}

			if ( timespan.Days > 0 ) {
				return string.Format( "{0} {1}", timespan.Days, Localizer.SafeLocalize( "command_timeString_days_long" ) );
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns null when there is no teleport data, otherwise true for a non-random teleport
		/// and false for a random one.
		/// </summary>
		public static Boolean? GetTeleportType( SectorTeleportData data ) {
			return (data == null) ? ( Boolean? ) null : !data.Random;
		}

		/// <summary>
		/// Returns false when the feature is off or the effect is already active. Otherwise it is
		/// true if any item in the list stored under type key 23 has the auto-hide effect and
		/// passes IsBuyableOrBought. Every item in that list is expected to have EffectData,
		/// because it is read without a null check.
		/// </summary>
		public static Boolean IsAutoHideProlongable( UserReadContext user ) {

			if ( !AppModel.Settings.Features.UnitAutoHideEnabled ) {
				return false;
			}

			EffectItem effect = user.Effect.GetActiveEffect( EffectTypeId.UserAutoMoveTroopsBunker, AppModel.UserId );
			if ( effect != null ) {
				return false;
			}

			return StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[ 23 ].Any( item =>
				item.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker &&
				IsBuyableOrBought( user, item )
			);
		}

		/// <summary>
		/// Opens a read context only for the check and disposes it afterwards.
		/// </summary>
		public static Boolean IsBuyableOrBought( BlackMarketItem item ) {
			using ( UserReadContext user = AppModel.ReadUserOrUseCurrent() ) {
				return IsBuyableOrBought( user, item );
			}
		}

		public static Boolean IsBuyableOrBought( UserReadContext user, BlackMarketItem item ) {
			// Returns true when the item has a price for this user or already appears among the
			// user's bought items, matched by type id against the item id.
			return item.GetPrice( user ) != null || user.BlackMarket.BoughtItems.Any( marketItem => ( ( Int32 ) marketItem.TypeId == item.Id ) );
		}

		/// <summary>
		/// Returns true only when the user is placed on the map and the highest won raid level has
		/// reached the novice limit.
		/// </summary>
		public static Boolean ValidateAditionalLocationsItemDisplay( UserReadContext user ) {
			return user.MapPos != null && user.Raids.MaxWonLevel >= StaticData.Current.MaxLocationLevelNovice;
		}

		/// <summary>
		/// Runs the checks in a fixed order and stops at the first failure. Each failure shows its
		/// own message box, except the radar check, which opens none here. The daily-use check
		/// fails only when the refresh count equals the maximum exactly.
		/// </summary>
		public static Boolean ValidateAdditionalRobberyItemUsage( UserReadContext user ) {
			if ( user.MapPos == null ) {
				AppViewModel.Dialogs.OpenMessageBox( Localizer.Instance.Localize( "forms-radar-addExtraLocationsItem-userNotOnMap" ), DialogResult.Ok, true );
				return false;
			}

			if ( !FormsHelper.RadarValidateOpend( user ) ) {
				return false;
			}

			if (!user.Sector.Buildings.Any(b => b.TypeId == BuildingTypeId.BuildingIdResearchCenter)) {
				AppViewModel.Dialogs.OpenMessageBox( Localizer.Instance.Localize( "forms-radar-addExtraLocationsItem-researchCenterNotBuild" ), DialogResult.Ok, true );
				return false;
			}

			if (user.Raids.MaxWonLevel < StaticData.Current.MaxLocationLevelNovice) {
				AppViewModel.Dialogs.OpenMessageBox( Localizer.Instance.Localize( "forms-radar-addExtraLocationsItem-tutorialLocationsNotClosed" ), DialogResult.Ok, true );
				return false;
			}

			if ( !LocationsHelper.ValidateRaidLocationsCount( user ) ) {
				AppViewModel.Dialogs.OpenMessageBox( Localizer.Instance.Localize( "forms-radar-addExtraLocationsItem-userHasTooMuchLocations" ), DialogResult.Ok, true );
				return false;
			}

			if ( user.Raids.TodayBonusRefreshesCount == StaticData.Current.BonusRefreshesMaxCount ) {
				AppViewModel.Dialogs.OpenMessageBox( Localizer.Instance.Localize( "forms-radar-addExtraLocationsItem-itemAlreadyUsedToday" ), DialogResult.Ok, true );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Clamps at zero: a maximum of 5 with 7 active locations returns 0, not -2.
		/// </summary>
		public static Int32 GetAvailableAdditionalLocationsAmount( UserReadContext user ) {

			var res = (StaticData.Current.MaxNewLocationsPerRefresh - user.Raids.GetActiveRaidLocationsCount());
            if (res < 0) { res = 0; }
		    return res;
        }

		/// <summary>
		/// Both the effect and its ActiveState must be present; in that case the auto-hide alert is
		/// shown and true is returned.
		/// </summary>
		public static Boolean CheckIfActive()
		{
			EffectItem effect;

			using (var user = AppModel.ReadUserOrUseCurrent()) {
				effect = user.Effect.GetActiveEffect(EffectTypeId.UserAutoMoveTroopsBunker, AppModel.UserId);
			}

			{
				var ret = effect != null && effect.ActiveState != null;
				if (ret) { ShowAlert();	}
				return ret;
			}
		}

		/// <summary>
		/// Returns true when any bought item's static data carries the auto-hide effect, and shows
		/// the same alert in that case. Bought types with no static data entry are skipped.
		/// </summary>
		public static Boolean CheckIfHasItem() {
			Boolean hasItems; 

			using ( UserReadContext user = AppModel.ReadUserOrUseCurrent() ) {
				ICollection<UserBlackMarketItem> items = user.BlackMarket.BoughtItems;

				hasItems = items.Any( item => {
					BlackMarketItem data = StaticData.Current.BlackMarketData.GetType( ( Int32 ) item.TypeId );
					return ( data != null && data.EffectData != null && ( data.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker ) );
				} );
			}

			if ( hasItems ) ShowAlert();

			return hasItems;
		}

		/// <summary>
		/// Opens a cancellable alert with a single OK button; it is used by both CheckIfActive and
		/// CheckIfHasItem.
		/// </summary>
		private static void ShowAlert()
		{
			AppViewModel.Popups.Open( PopupType.AlertPopup, new AlertPopupContext.State {
				Buttons = DialogResult.Ok,
				IsCancellable = true,
				Message = Localizer.Instance.Localize("popup-blackMarket-autoHideIsActive"),
			} );
		}

		/// <summary>
		/// Categories that GetItemType returns; VipItems is its fallback for items that carry none
		/// of the checked data blocks.
		/// </summary>
		public enum ItemType {
			ResourcesProductionAcceleartion,
			ResourceKit,
			ConstructionBoost,
			ConstructionBlocks,
			MovementBoost,
			VipItems,
			VipActivators,
			VipPoints,
			MissionChests
		}

		/// <summary>
		/// Result of GetSendingTroopsBoostValues: an icon index plus the localized explanation and
		/// name.
		/// </summary>
		public class SendingTroopsBoostValues {
			public Int32 IconId;
			public String BoostExplanation;
			public String BoostName;
		}
	}
}
